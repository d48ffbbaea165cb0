/*
 * Holds one policy that applies on an agent: its feature, name, revision and policy type. The
 * constructor sets all four once, and read-only properties with no setters expose them, so an
 * instance never changes after construction.
 */
using System;

namespace Caltavex.Common.Agent.Interfaces
{
    /// <summary>
    /// [Serializable] lets the runtime serializers copy all four private fields, so any field added
    /// later must also be of a serializable type.
    /// </summary>
    [Serializable]
    public class EffectivePolicyInfo
    {
        public EffectivePolicyInfo(string feature, string name, uint revision, Policy.PolicyTypes type)
        {
            feature_ = feature;
            name_ = name;
            revision_ = revision;
            type_ = type;
        }

        private string feature_;
        private string name_;
        private uint revision_;
        private Policy.PolicyTypes type_;

        public string Feature
        {
            get { return feature_; }
        }
        public string Name
        {
            get { return name_; }
        }
        public uint Revision
        {
            get { return revision_; }
        }
        public Caltavex.Common.Policy.PolicyTypes Type
        {
            get { return type_; }
        }
    }
}
