using System.Reflection;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Pages;
using CyteNix.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

// The engine keeps the loaded batch's projects and profiles in static collections: one batch loads at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyteNix.Tests
{
    /// <summary>
    /// A fresh copy of examples/preview in a lower-case temp folder named preview, and the view model loaded from it
    /// as the page joins it.
    /// </summary>
    public class Sample
    {
        /// <summary>
        /// The path comes from assembly metadata keyed ExamplesFolder; First throws when the test
        /// project sets no such attribute.
        /// </summary>
        public static readonly string Examples = typeof(Sample).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(p => p.Key == "ExamplesFolder").Value;

        /// <summary>
        /// Resource files are looked up under Resources for ValidationBatch, so tests see the same
        /// texts as the page.
        /// </summary>
        public static readonly IStringLocalizer<ValidationBatch> Localizer = new StringLocalizer<ValidationBatch>(
            new ResourceManagerStringLocalizerFactory(Options.Create(new LocalizationOptions { ResourcesPath = "Resources" }), NullLoggerFactory.Instance));

        public Sample()
        {
            // The GUID parent gives every Sample its own copy, so a test that edits or moves batch
            // files never affects another test.
            PreviewPath = Path.Combine(Path.GetTempPath(), "cytenix-" + Guid.NewGuid().ToString("N"), "preview");
            foreach (var file in Directory.GetFiles(Path.Combine(Examples, "preview"), "*", SearchOption.AllDirectories))
            {
                // Keeping the path relative to the source folder rebuilds the same subfolder
                // layout under the copy.
                var target = Path.Combine(PreviewPath, Path.GetRelativePath(Path.Combine(Examples, "preview"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public string PreviewPath { get; }
        public ModalService Modal { get; } = new ModalService();
        public List<string> Messages { get; } = new();
        public List<string> Moves { get; } = new();

        public string TempFile(string name) => Path.Combine(PreviewPath, "temp", name);

        /// <summary>
        /// The view model of a document field by name.
        /// </summary>
        public static FieldBaseViewModel Field(ValidationBatchViewModel vm, string name) => vm.FieldsViewModel.Fields.First(p => p.Name == name);

        /// <summary>
        /// Loads the sample batch into a view model wired like the page wires it.
        /// </summary>
        public ValidationBatchViewModel Load()
        {
            var vm = new ValidationBatchViewModel(Modal, new SpinnerService())
            {
                Localize = Localizer,
                StateHasChanged = _ => { },
                MoveToField = field => Moves.Add(field.Name),
                SendMessageAction = (title, key, parameters) => Messages.Add(key + (parameters == null ? "" : ":" + string.Join(",", parameters))),
                SendErrorAction = (title, key, parameters) => Messages.Add(key + (parameters == null ? "" : ":" + string.Join(",", parameters)))
            };
            // The load is awaited synchronously because the tests that call it are synchronous.
            vm.LoadBatch(PreviewPath).GetAwaiter().GetResult();
            return vm;
        }
    }
}
