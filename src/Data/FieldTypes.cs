/*
 * Declares the same two-member field kind, batch or document, in two namespaces.
 */
namespace CyteNix.Data.Shared.PagesViewModels
{
    public enum FieldTypes
    {
        Batch,
        Document
    }
}

namespace CyteNix.Data
{
    public enum FieldTypes
    {
        Batch,
        Document
    }
}
