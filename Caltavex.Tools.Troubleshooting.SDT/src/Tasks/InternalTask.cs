#region Using

using System;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;
using Caltavex.Tools.Troubleshooting.SDT.Core;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Tasks
{
    public abstract class InternalTask : Core.Tasks.Task
    {
        protected InternalTask(XmlElement taskElement, TaskContext context)
            : base(taskElement, context)
        {
        }
      
        
        /// <summary>
        /// Reads the machine token from the native provider into the Token parameter and records
        /// the outcome in Success.
        /// </summary>
        public class GetFingerPrint : InternalTask
        {
            [DllImport(@"ArmProvider.dll", EntryPoint = "GetToken", ExactSpelling = false, SetLastError = true,
                 CharSet = CharSet.Unicode)]
            private static extern bool GetToken(char[] token, int length);


            #region Parameter Keys

            private const string KEY_TOKEN = "Token";
            private const string KEY_SUCCESS = "Success";
            #endregion

            public GetFingerPrint(XmlElement taskElement, TaskContext context)
                : base(taskElement, context)
            {
            }

            public string Token
            {
                set { SetParam(KEY_TOKEN, value); }
            }

            public Boolean Success
            {
                set { SetParam(KEY_SUCCESS, value.ToString()); }
            }

            protected override bool Execute_()
            {
                try
                {
                    // The buffer is 255 chars and the native call is told the same length. Unused
                    // chars stay '\0' and are trimmed together with spaces.
                    char[] token = new char[255];
                    if (GetToken(token, 255))
                    {
                        Success = true;
                        Token = new string(token).Trim(' ', '\0');
                        return true;
                    }
                    else
                    {
                        Success = false;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    tracer_.Error(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Passes the configured challenge response to the native provider to turn off tamper
        /// protection. The result is reported on the console.
        /// </summary>
        public class DisableAntiTampering : InternalTask
        {
            #region Parameter Keys

            private const string KEY_CHALLENGE_RESPONSE = "ChallengeResponse";
            #endregion

            [DllImport(@"ArmProvider.dll", EntryPoint = "VerifyCleanupKey", ExactSpelling = false, SetLastError = true,
                 CharSet = CharSet.Unicode)]
            private static extern bool VerifyCleanupKey(char[] key, int length, bool disableAgent);
            
            public DisableAntiTampering(XmlElement taskElement, TaskContext context)
                : base(taskElement, context)
            {
            }

            public string ChallengeResponse
            {
                get { return GetParam(KEY_CHALLENGE_RESPONSE); }
            }

            protected override bool Execute_()
            {
                try
                {
                    Console.WriteLine();
                    // The length passed is always 255, whatever the real length of the response,
                    // so the native side must not read past the array it receives.
                    if (VerifyCleanupKey(ChallengeResponse.ToCharArray(), 255, true))
                    {
                        Console.WriteLine("Disable Anti Tampering Success");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("Disable Anti Tampering Failed - Check the challenge response");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    tracer_.Error(ex);
                    return false;
                }
            }
        }

    }
}
