/*
 * Turns a tokenization rule's verifier description into an IPatternVerifier. The description's
 * type name is compared with the full names of the two built-in verifier types. A Luhn verifier is
 * built from its parsed arguments, and the South African ID verifier takes no arguments. Any other
 * type name is loaded from its assembly by reflection and constructed with the argument values as
 * strings.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    public static class PatternVerifierFactory
    {
        private static string _luhnVerifierTypeName;
        private static string _SAIdVerifierTypeName;

        static PatternVerifierFactory()
        {
            // Full names include the namespace and are computed once, so each lookup is only a
            // string comparison.
            _luhnVerifierTypeName = typeof(LuhnVerifier).FullName;
            _SAIdVerifierTypeName = typeof(SouthAfricanIdNumberVerifier).FullName;
        }

        public static IPatternVerifier GetVerifier(TokenizationRule.TokenVerifier verifierData)
        {
            // The match must be exact and case-sensitive against the full type name. A short class
            // name falls through to the reflection path.
            if (string.Compare(verifierData.Type, _luhnVerifierTypeName) == 0)
            {
                return _CreateLuhnVerifier(verifierData.GetVerifierArgs());
            }
            else if (string.Compare(verifierData.Type, _SAIdVerifierTypeName) == 0)
            {
                // Any arguments in the description are ignored for this verifier.
                return new SouthAfricanIdNumberVerifier();
            }
            else
            {
                return _CreateVerifierDynamically(verifierData);
            }
        }

        private static IPatternVerifier _CreateLuhnVerifier(IDictionary<string, string> args)
        {
            // The vector is a comma-separated list of integers, for example "1,2,1,2" becomes
            // {1,2,1,2}. A missing key or a non-numeric entry throws, and the exception is not
            // caught here.
            string[] allData = args["multiplicationVector"].Split(new char[] { ',' });
            int[] vector = new int[allData.Length];
            for (int i = 0; i < allData.Length; i++)
            {
                vector[i] = Int32.Parse(allData[i]);
            }
            // The key is looked up with the spelling "devisionNumber", so the configuration must
            // use that exact key.
            int divisionNumber = Int32.Parse(args["devisionNumber"]);
            bool sumTwoDigitMultiplicationResult = Boolean.Parse(args["sumTwoDigitMultiplicationResult"]);

            return new LuhnVerifier(vector, divisionNumber, sumTwoDigitMultiplicationResult);
        }

        /// <summary>
        /// Passes the argument values as constructor arguments in dictionary order. The target type
        /// needs a constructor that takes that many strings, or none when the args are null.
        /// </summary>
        private static IPatternVerifier _CreateVerifierDynamically(TokenizationRule.TokenVerifier verifierData)
        {
            Type type = Caltavex.Utils.ReflectionUtils.GetType(verifierData.Type, verifierData.Assembly);
            IDictionary<string, string> args = verifierData.GetVerifierArgs();
            object[] objArgs = null;
            if (args != null)
            {
                objArgs = new object[args.Count];
                int i = 0;
                foreach (string currArg in args.Values)
                {
                    objArgs[i] = currArg;
                    i++;
                }
            }

            // With null objArgs the parameterless constructor is used. The cast throws
            // InvalidCastException if the loaded type does not implement IPatternVerifier.
            return (IPatternVerifier)Activator.CreateInstance(type, objArgs);
        }
    }
}
