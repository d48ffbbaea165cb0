#pragma warning disable 1591

using Caltavex.Common.Agent.Interfaces;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetDLPMachinePolicyCompletedEventHandler(object sender, GetDLPMachinePolicyCompletedEventArgs e);

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetDLPPoliciesCompletedEventHandler(object sender, GetDLPPoliciesCompletedEventArgs e);

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetDLPUserPolicyCompletedEventHandler(object sender, GetDLPUserPolicyCompletedEventArgs e);

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetMachinePolicyAuthenticatedCompletedEventHandler(object sender, GetMachinePolicyAuthenticatedCompletedEventArgs e);

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetMachinePolicyCompletedEventHandler(object sender, GetMachinePolicyCompletedEventArgs e);

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetUserPolicyAuthenticatedCompletedEventHandler(object sender, GetUserPolicyAuthenticatedCompletedEventArgs e);

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetUserPolicyCompletedEventHandler(object sender, GetUserPolicyCompletedEventArgs e);

/// <summary>
/// Base of the completed-event arguments of PolicyWebServiceClient: the results array of the
/// asynchronous call, in the order of the method's return value and out parameters.
/// </summary>
public abstract class PolicyWebServiceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    protected readonly object[] results;

    protected PolicyWebServiceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}

/// <remarks/>
public class GetDLPMachinePolicyCompletedEventArgs : PolicyWebServiceCompletedEventArgs
{
    internal GetDLPMachinePolicyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public class GetDLPPoliciesCompletedEventArgs : PolicyWebServiceCompletedEventArgs
{
    internal GetDLPPoliciesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public class GetDLPUserPolicyCompletedEventArgs : PolicyWebServiceCompletedEventArgs
{
    internal GetDLPUserPolicyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public class GetMachinePolicyAuthenticatedCompletedEventArgs : PolicyWebServiceCompletedEventArgs
{
    internal GetMachinePolicyAuthenticatedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public class GetMachinePolicyCompletedEventArgs : PolicyWebServiceCompletedEventArgs
{
    internal GetMachinePolicyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public class GetUserPolicyAuthenticatedCompletedEventArgs : PolicyWebServiceCompletedEventArgs
{
    internal GetUserPolicyAuthenticatedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public class GetUserPolicyCompletedEventArgs : PolicyWebServiceCompletedEventArgs
{
    internal GetUserPolicyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

#pragma warning restore 1591
