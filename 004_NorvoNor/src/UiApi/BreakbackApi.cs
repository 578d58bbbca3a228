/*
 * Holds the parameters for a breakback request as plain public fields; the API class itself has
 * only an empty constructor.
 */
namespace NorvoNor.UiApi
{
    using System.Collections.Generic;
    public class BreakbackApi
    {

        public class BreakbackParams
        {
            /// <summary>
            /// Calculation runs unless a caller sets this to false.
            /// </summary>
            public bool runCalculation = true;
            public string modelName;
            public string artifactId;
            public string artifactName;
            public string artifactType;
            public UiObject reportWorksheet;
            public Dictionary<string, string> cell;
            public Dictionary<string, List<string>> hold;
            public Dictionary<string, Dictionary<string, string>> historic;
            public string spread;
            public string trend;
            public string type;
            public string value;
        }



        public BreakbackApi()
        {
        }

    }
}
