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

#pragma warning restore 1591
