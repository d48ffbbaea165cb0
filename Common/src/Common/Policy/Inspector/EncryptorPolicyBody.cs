/*
 * Defines the encryptor's policy body, which adds only a fixed feature name and the current body
 * version to what BasePolicyBody provides, while construction, string parsing and serialization
 * come from the base class.
 */
using System;
using System.Xml.Serialization;

namespace Caltavex.Common.Policy.Inspector
{
    [Serializable]
    public class EncryptorPolicyBody : BasePolicyBody    
    {
        //                               Version info
        //----------------------------------------------------------------------------- 
        public static readonly int Version = Version_345_GA;
		
        /// <summary>
        /// Version is set from this constant, so BodyVersion currently reports 4.
        /// </summary>
        public const int Version_345_GA         = 4;
        public const int Version_SP4            = 3;
        public const int Version_SP3            = 2;
        public const int Version_SP2            = 1;

        // Constructors
        public EncryptorPolicyBody() : base() {}

        /// <summary>
        /// Clone depends on this constructor to rebuild a body from its text.
        /// </summary>
        public EncryptorPolicyBody ( string bodyString )
            : base (bodyString)
        {
        }


        public EncryptorPolicyBody(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
            : base(info, ctxt)
        {
        }

        public override BasePolicyBody Clone()
        {
            // The copy is rebuilt from this body's string form rather than by copying fields.
            return new EncryptorPolicyBody ( this.ToString () );
        }


        //-----------------------------------------------------
        // Public interface overrides
        //-----------------------------------------------------
        public override string FeatureName
        {
            get { return "$$$encryptor"; }
        }

        /// <summary>
        /// Every instance returns the same static Version, not a per-object value.
        /// </summary>
        public override int BodyVersion
        {
            get { return Version; }
        }
    }
}
