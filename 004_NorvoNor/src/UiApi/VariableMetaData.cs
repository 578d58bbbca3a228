/*
 * Data shapes for the variable-setup metadata calls, used both as the request and as the response
 * of GetVariableMetaData and as the body of BulkSaveVariables.
 */
using System.Collections.Generic;

namespace NorvoNor.UiApi
{
	public class VariableMetaData
	{
		public string modelName { get; set; }
		public List<string> calcName { get; set; }

		public List<string> models { get; set; }

		public List<string> calculations { get; set; }
		public VariableData variableInfo { get; set; }
		/// <summary>
		/// Each entry here holds one variable name with a list of values, one per dimension.
		/// </summary>
		public List<VariablesData> variables { get; set; }
        //... New Select variables.
        public VariableSelection selection {get; set;}

	}
	
	/// <summary>
	/// A single variable with its current value and, in newValue, the value to change it to.
	/// </summary>
	public class VariableData
	{
		public string name { get; set; }
		public string value { get; set; }
		public string dimension { get; set; }
        public string newValue { get; set; }

	}

	public class VariablesData
	{
		public string name { get; set; }
		public List<VariablesDataInfo> valInfo { get; set; }
	}
	
	/// <summary>
	/// Unlike VariablesData, this holds only one value and dimension, the one that was picked for
	/// the selection.
	/// </summary>
	public class SelVariablesData
	{
		public string name { get; set; }
		public VariablesDataInfo valInfo { get; set; }
	}

	public class VariablesDataInfo
	{
		public string value { get; set; }
		public string dimension { get; set; }
	}
	
	//... New class for selection.
	public class VariableSelection
	{
		public string model { get; set; }
		public List<string> calculation { get; set; }
		public SelVariablesData variable { get; set; }

	}

}
