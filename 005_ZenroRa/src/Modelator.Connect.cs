/*
 * Fills in any blank connection setting from fixed worksheet cells, then hands all four settings
 * to the shared connection object.
 */
namespace ZenroRa
{
    using Excel = Microsoft.Office.Interop.Excel;
    using System.Dynamic;

    using Microsoft.CSharp;
    using Microsoft.Office.Interop.Excel;

    using Newtonsoft.Json;

    using RestSharp;

    using Formatting = Newtonsoft.Json.Formatting;

    public partial class Modelator : IModelator
    {
        private void connect()
        {
            // Settings that already hold non-blank text are kept, so only blank or null ones are
            // read from column B, rows 6 to 9.
            if (string.IsNullOrWhiteSpace(this.api))
            {
                this.api = (string)this.testCaseWorksheet.Cells[6, 2].Value2;
            }

            if (string.IsNullOrWhiteSpace(this.username))
            {
                this.username = (string)this.testCaseWorksheet.Cells[7, 2].Value2;
            }

            if (string.IsNullOrWhiteSpace(this.password))
            {
                this.password = (string)this.testCaseWorksheet.Cells[8, 2].Value2;
            }

            if (string.IsNullOrWhiteSpace(this.application))
            {
                this.application = (string)this.testCaseWorksheet.Cells[9, 2].Value2;
            }

            // An empty cell yields null, which is passed on unchanged.
            this.common.Connect(this.api, this.username, this.password, this.application);
        }
    }
}
