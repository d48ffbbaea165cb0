/*
 * A policy body tagged with a feature name that is checked on every construction path, serialized
 * under the featureName key and carried over by Clone. Its body version is the class-wide Version
 * of 1.
 */
using System;
using System.Runtime.Serialization;
using Caltavex.Utils;

namespace Caltavex.Common.Policy.Inspector
{
	[Serializable]
	public class ParameterizedPolicyBody : BasePolicyBody
	{
		private string featureName_;

		public ParameterizedPolicyBody(string featureName)
			: this(featureName, String.Empty)
		{
		}

		/// <summary>
		/// The feature name passes through ArgumentGuard.NotNullOrEmpty before it is stored; the
		/// single-argument constructor supplies an empty body.
		/// </summary>
		public ParameterizedPolicyBody(string featureName, string body) : base(body)
		{
			SetFeatureName_(featureName);
		}

		/// <summary>
		/// Reads the same "featureName" key that GetObjectData writes. Both use the literal rather
		/// than SerializationStrings.FEATURE_NAME, so all three must hold the same text.
		/// </summary>
		public ParameterizedPolicyBody(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			SetFeatureName_(serializationInfo.GetString("featureName"));
		}

		/// <summary>
		/// The copy's body is whatever ToString returns for this instance.
		/// </summary>
		public override BasePolicyBody Clone()
		{
			return new ParameterizedPolicyBody(featureName_, ToString());
		}

		public override string FeatureName
		{
			get { return featureName_; }
		}

		public override int BodyVersion
		{
			get { return Version; }
		}

		#region ISerializable Members

		public override void GetObjectData(SerializationInfo serializationInfo, StreamingContext streamingContext)
		{
			base.GetObjectData(serializationInfo, streamingContext);
			serializationInfo.AddValue("featureName", featureName_);
		}

		#endregion

		#region Constants
		public static readonly int Version = 1;

		private static class SerializationStrings
		{
			public const string FEATURE_NAME = "featureName";
		}
		#endregion

		private void SetFeatureName_(string featureName)
		{
			ArgumentGuard.NotNullOrEmpty(featureName);
			featureName_ = featureName;
		}
	}
}
