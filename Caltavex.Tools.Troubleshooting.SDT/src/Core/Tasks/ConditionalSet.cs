using System.Xml;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
	/// <summary>
	/// Sets the param named by SetParameter to PositiveResult or NegativeResult, depending on
	/// whether the param named by ConditionParam is in the list.
	/// </summary>
	public class ConditionalSet : Task
	{
		#region [Constants]
		private const string KEY_CONDITION_PARAM = "ConditionParam";
		private const string KEY_CONDITION_EXPECTED = "ConditionExpected";
		private const string KEY_RESULT_PARAM_NAME = "SetParameter";
		private const string KEY_POSITIVE_RESULT = "PositiveResult";
		private const string KEY_NEGATIVE_RESULT = "NegativeResult";
		private const char CONDITION_SEPERATOR = ',';
		#endregion

		#region [Constructors]
		public ConditionalSet(XmlElement taskElement, TaskContext context) : base(taskElement, context) { }
		#endregion

		#region [Overrides]

		protected override bool Execute_()
		{
			tracer_.Info("iff $${0}$$ == {1} then $${2}$$<--{3} Else $${2}$$<--{4}", ConditionParam, ConditionExpected, ResultParamName, PositiveResult, NegativeResult);

			string result = (Result) ? PositiveResult : NegativeResult;

			Context_.SetParam(ResultParamName, result);

			return true;
		} 
		#endregion
		
		#region [Properties]
		public string ConditionParam
		{
			get { return GetParam(KEY_CONDITION_PARAM); }
		}

		public string ConditionExpected
		{
			get { return GetParam(KEY_CONDITION_EXPECTED); }
		}

		public string ResultParamName
		{
			get { return GetParam(KEY_RESULT_PARAM_NAME); }
		}

		public string PositiveResult
		{
			get { return GetParam(KEY_POSITIVE_RESULT); }	
		}
		
		public string NegativeResult
		{
			get { return GetParam(KEY_NEGATIVE_RESULT); }
		}

		/// <summary>
		/// ConditionExpected is a comma list of accepted values, compared exactly and
		/// case-sensitively; e.g. "x64,IA64" matches either.
		/// </summary>
		public bool Result
		{
			get
			{
				// ConditionParam holds a context key, not a value, and a missing key throws.
				string condition = Context_.GetParam(ConditionParam);
				string[] expected = ConditionExpected.Split(CONDITION_SEPERATOR);
				foreach (string expect in expected)
				{
					if(condition == expect)
					{
						return true;
					}
				}
				return false;

			}
		}
		#endregion
	}
}
