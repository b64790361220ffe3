/*
 * Renders the LookupDialog component with bUnit over a view model loaded from the sample batch,
 * opens lookups through the fields view model's ExecuteLookup and reads the rendered table back as
 * pipe-joined row strings. Each test gets its own context, sample and rendered dialog from the
 * constructor, and Dispose releases the bUnit context. The tests cover picking a row from a rule
 * lookup, a CSV lookup and a MariaDB table lookup, contains and wildcard matching, and the message
 * shown when the CSV file is gone.
 */
using Bunit;
using CEActExtraction.DbTypes;
using CEActValidation;
using CEActValidation.Settings.ValidationRules;
using CyteNix.Data;
using CyteNix.Data.Validation;
using CyteNix.Pages.Validation.Components;
using Microsoft.AspNetCore.Components.Web;
using static CyteNix.Tests.Sample;

namespace CyteNix.Tests
{
    /// <summary>
    /// The lookup dialog over the sample's CSV file and MariaDB table, opened by rule and database lookup buttons.
    /// </summary>
    public class LookupTests : IDisposable
    {
        private readonly BunitContext context = new();
        private readonly Sample sample = new();
        private readonly ValidationBatchViewModel vm;
        private readonly IRenderedComponent<LookupDialog> dialog;

        public LookupTests()
        {
            vm = sample.Load();
            // The dialog is rendered once; each Open re-renders this same component, so a lookup
            // opened after another reuses it.
            dialog = context.Render<LookupDialog>(parameters => parameters.Add(p => p.ViewModel, vm));
        }

        /// <summary>
        /// Flattens combiners one level so that lookup buttons nested inside a combiner on the
        /// first tab are found too; First throws if no button has the name.
        /// </summary>
        private ValidationFormLookupButton Button(string name) => vm.Settings.DocumentTemplate.Tabs[0].Items
            .SelectMany(p => p is ValidationFormCombiner combiner ? combiner.Items : new() { p }).OfType<ValidationFormLookupButton>().First(p => p.Name == name);

        private string[] Open(string button)
        {
            vm.FieldsViewModel.ExecuteLookup(Button(button));
            // Re-rendering after ExecuteLookup makes the table show the lookup's records before
            // Rows reads them.
            dialog.Render();
            return Rows();
        }

        /// <summary>
        /// Each body row becomes its cells' text joined by "|", such as "C-1001|Acme
        /// Trading|Rotterdam".
        /// </summary>
        private string[] Rows() => dialog.FindAll("tbody tr").Select(p => string.Join("|", p.Children.Select(c => c.TextContent))).ToArray();

        private string[] Search(string filter)
        {
            // Types into the first filter-row input, then presses Enter on the first filter-row
            // div to run the search again.
            dialog.Find(".k-filter-row input").Input(filter);
            dialog.Find(".k-filter-row div").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            return Rows();
        }

        [Fact]
        public void ARuleLookupRowFillsTheRuleFields()
        {
            // The dialog opens already narrowed: the wildcard search below finds C-2001 and
            // C-3001, which are not listed here.
            Assert.Equal(new[] { "C-1001|Acme Trading|Rotterdam", "C-1002|Initech Supplies|Utrecht" }, Open("RuleLookup"));
            Assert.Equal(LookupDialogOrigins.ValidationRule, vm.LookupDialogOrigin);

            // Picking the second row closes the dialog, fills both customer fields from the row
            // and makes CustomerNumber valid; Reference gets text that is not in the row.
            dialog.FindAll("tbody tr")[1].Click();

            Assert.False(vm.IsLookupVisible);
            Assert.Equal(("C-1002", "Initech Supplies", true), (Field(vm, "CustomerNumber").Value, Field(vm, "CustomerName").Value, Field(vm, "CustomerNumber").IsValid));
            Assert.Equal("Picked in CustomerLookup", Field(vm, "Reference").Value);
        }

        [Fact]
        public void ACsvLookupSearchesAgainOnEnterAndFillsTheMappedFields()
        {
            Assert.Equal(2, Open("CsvLookup").Length);

            Assert.Equal(new[] { "C-2001|Globex Retail|Leiden" }, Search("2001"));
            dialog.Find("tbody tr").Click();

            Assert.Equal(("C-2001", "Globex Retail"), (Field(vm, "CustomerNumber").Value, Field(vm, "CustomerName").Value));
        }

        [Fact]
        public void ARelationalLookupAfterOneWithMoreColumnsReadsTheMariaDbTable()
        {
            var connection = Environment.GetEnvironmentVariable("CYTENIX_TEST_MARIADB");
            // The test fails rather than skips when CYTENIX_TEST_MARIADB is unset.
            Assert.False(string.IsNullOrEmpty(connection), "CYTENIX_TEST_MARIADB names the MariaDB database of the sample's suppliers table");
            ((ValidationFormLookupBaseDatabase)Button("SqlLookup").LookupTypeObject).Database.ConnectionString = connection;

            // Opening the three-column CSV lookup first checks that the SQL lookup then shows only
            // its own two headers.
            Assert.Equal(2, Open("CsvLookup").Length);
            Assert.Equal(new[] { "Northwind|Netherlands", "Contoso|Belgium", "Fabrikam|Germany" }, Open("SqlLookup"));
            Assert.Equal(new[] { "Supplier", "Country" }, dialog.FindAll("th").Select(p => p.TextContent));
            // A "*" becomes "%" in the SQL LIKE pattern, so "*kam" matches Fabrikam but not
            // Northwind or Contoso.
            Assert.Equal(new[] { "Fabrikam|Germany" }, Search("*kam"));
            dialog.Find("tbody tr").Click();

            Assert.Equal("Fabrikam", Field(vm, "Supplier").Value);
        }

        [Fact]
        public void SearchValuesMatchAsContainsOrWithWildcards()
        {
            // The cast throws if the sample's CustomerNumber rule is not a lookup rule.
            var rule = (ValidationRuleLookup)vm.Settings.DocumentValFields.First(p => p.Name == "CustomerNumber").ValidationRule;

            Assert.Equal(2, Open("RuleLookup").Length);
            // Without wildcards a value matches wherever the column contains it, ignoring case:
            // "c-200" finds only C-2001.
            Assert.Single(Search("c-200"));
            rule.IsRequireWildcard = true;
            // Opened again after the flag is set; now the whole value must match, so "C-*1" finds
            // three numbers and "C-100" finds none.
            Open("RuleLookup");
            Assert.Equal(new[] { "C-1001", "C-2001", "C-3001" }, Search("C-*1").Select(p => p.Split('|')[0]));
            Assert.Empty(Search("C-100"));
        }

        [Fact]
        public void AFailingSearchTellsTheUser()
        {
            // With the CSV file deleted, no rows show and exactly one message reaches the user.
            File.Delete(Path.Combine(sample.PreviewPath, "lookup", "customers.csv"));

            Assert.Empty(Open("CsvLookup"));

            Assert.Equal("Message_Error_DialogLookup", sample.Messages.Single());
        }

        public void Dispose()
        {
            context.Dispose();
        }
    }
}
