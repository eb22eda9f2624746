/*
 * Gives each Rml3 test class the Rml3 data folder and its own temp folder.
 */
namespace MidaDorTests.Rml3
{
    public abstract class Rml3TestBase : TempFolderTest
    {
        protected Rml3TestBase()
            : base("Rml3")
        {
        }
    }
}
