#pragma warning disable 1591

namespace com.almezo.wp.veltabex {
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Diagnostics;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PolicyWebServiceSoap", Namespace="http://tempuri.org/")]
    public class PolicyWebServiceClient : System.Web.Services.Protocols.SoapHttpClientProtocol {

        private System.Threading.SendOrPostCallback GetMachinePolicyOperationCompleted;

        private System.Threading.SendOrPostCallback GetMachinePolicyAuthenticatedOperationCompleted;

        private System.Threading.SendOrPostCallback GetUserPolicyOperationCompleted;

        private System.Threading.SendOrPostCallback GetUserPolicyAuthenticatedOperationCompleted;

        private System.Threading.SendOrPostCallback GetDLPMachinePolicyOperationCompleted;

        private System.Threading.SendOrPostCallback GetDLPUserPolicyOperationCompleted;

        private System.Threading.SendOrPostCallback GetDLPPoliciesOperationCompleted;
        /// <remarks/>
        public event GetMachinePolicyCompletedEventHandler GetMachinePolicyCompleted;
        /// <remarks/>
        public event GetMachinePolicyAuthenticatedCompletedEventHandler GetMachinePolicyAuthenticatedCompleted;
        /// <remarks/>
        public event GetUserPolicyCompletedEventHandler GetUserPolicyCompleted;
        /// <remarks/>
        public event GetUserPolicyAuthenticatedCompletedEventHandler GetUserPolicyAuthenticatedCompleted;
        /// <remarks/>
        public event GetDLPMachinePolicyCompletedEventHandler GetDLPMachinePolicyCompleted;
        /// <remarks/>
        public event GetDLPUserPolicyCompletedEventHandler GetDLPUserPolicyCompleted;
        /// <remarks/>
        public event GetDLPPoliciesCompletedEventHandler GetDLPPoliciesCompleted;
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMachinePolicy", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetMachinePolicy(int clientVersion, string clientId, int clientType, string computerName, string userName, int clientSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] clientSignature, out int serverSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] serverSignature, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] policies, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] cert) {
            object[] results = this.Invoke("GetMachinePolicy", new object[] {
                        clientVersion,
                        clientId,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature});
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            return ((int)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginGetMachinePolicy(int clientVersion, string clientId, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMachinePolicy", new object[] {
                        clientVersion,
                        clientId,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature}, callback, asyncState);
        }

        /// <remarks/>
        public int EndGetMachinePolicy(System.IAsyncResult asyncResult, out int serverSnapshot, out byte[] serverSignature, out byte[] policies, out byte[] cert) {
            object[] results = this.EndInvoke(asyncResult);
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            return ((int)(results[0]));
        }

        /// <remarks/>
        public void GetMachinePolicyAsync(int clientVersion, string clientId, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature) {
            this.GetMachinePolicyAsync(clientVersion, clientId, clientType, computerName, userName, clientSnapshot, clientSignature, null);
        }

        /// <remarks/>
        public void GetMachinePolicyAsync(int clientVersion, string clientId, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature, object userState) {
            if ((this.GetMachinePolicyOperationCompleted == null)) {
                this.GetMachinePolicyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMachinePolicyOperationCompleted);
            }
            this.InvokeAsync("GetMachinePolicy", new object[] {
                        clientVersion,
                        clientId,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature}, this.GetMachinePolicyOperationCompleted, userState);
        }

        private void OnGetMachinePolicyOperationCompleted(object arg) {
            if ((this.GetMachinePolicyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMachinePolicyCompleted(this, new GetMachinePolicyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetMachinePolicyAuthenticated", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetMachinePolicyAuthenticated(int clientVersion, string clientId, string clientToken, int clientType, string computerName, string userName, int clientSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] clientSignature, out int serverSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] serverSignature, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] policies, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] cert) {
            object[] results = this.Invoke("GetMachinePolicyAuthenticated", new object[] {
                        clientVersion,
                        clientId,
                        clientToken,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature});
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetMachinePolicyAuthenticated(int clientVersion, string clientId, string clientToken, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMachinePolicyAuthenticated", new object[] {
                        clientVersion,
                        clientId,
                        clientToken,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetMachinePolicyAuthenticated(System.IAsyncResult asyncResult, out int serverSnapshot, out byte[] serverSignature, out byte[] policies, out byte[] cert) {
            object[] results = this.EndInvoke(asyncResult);
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetMachinePolicyAuthenticatedAsync(int clientVersion, string clientId, string clientToken, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature) {
            this.GetMachinePolicyAuthenticatedAsync(clientVersion, clientId, clientToken, clientType, computerName, userName, clientSnapshot, clientSignature, null);
        }
        
        /// <remarks/>
        public void GetMachinePolicyAuthenticatedAsync(int clientVersion, string clientId, string clientToken, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature, object userState) {
            if ((this.GetMachinePolicyAuthenticatedOperationCompleted == null)) {
                this.GetMachinePolicyAuthenticatedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMachinePolicyAuthenticatedOperationCompleted);
            }
            this.InvokeAsync("GetMachinePolicyAuthenticated", new object[] {
                        clientVersion,
                        clientId,
                        clientToken,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature}, this.GetMachinePolicyAuthenticatedOperationCompleted, userState);
        }
        
        private void OnGetMachinePolicyAuthenticatedOperationCompleted(object arg) {
            if ((this.GetMachinePolicyAuthenticatedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMachinePolicyAuthenticatedCompleted(this, new GetMachinePolicyAuthenticatedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetUserPolicy", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetUserPolicy(int clientVersion, string clientId, int clientType, string computerName, string userName, int clientSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] clientSignature, out int serverSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] serverSignature, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] policies, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] cert) {
            object[] results = this.Invoke("GetUserPolicy", new object[] {
                        clientVersion,
                        clientId,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature});
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetUserPolicy(int clientVersion, string clientId, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUserPolicy", new object[] {
                        clientVersion,
                        clientId,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetUserPolicy(System.IAsyncResult asyncResult, out int serverSnapshot, out byte[] serverSignature, out byte[] policies, out byte[] cert) {
            object[] results = this.EndInvoke(asyncResult);
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetUserPolicyAsync(int clientVersion, string clientId, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature) {
            this.GetUserPolicyAsync(clientVersion, clientId, clientType, computerName, userName, clientSnapshot, clientSignature, null);
        }
        
        /// <remarks/>
        public void GetUserPolicyAsync(int clientVersion, string clientId, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature, object userState) {
            if ((this.GetUserPolicyOperationCompleted == null)) {
                this.GetUserPolicyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUserPolicyOperationCompleted);
            }
            this.InvokeAsync("GetUserPolicy", new object[] {
                        clientVersion,
                        clientId,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature}, this.GetUserPolicyOperationCompleted, userState);
        }
        
        private void OnGetUserPolicyOperationCompleted(object arg) {
            if ((this.GetUserPolicyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUserPolicyCompleted(this, new GetUserPolicyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetUserPolicyAuthenticated", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetUserPolicyAuthenticated(int clientVersion, string clientId, string clientToken, string userId, string userToken, int clientType, string computerName, string userName, int clientSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] clientSignature, out int serverSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] serverSignature, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] policies, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] cert) {
            object[] results = this.Invoke("GetUserPolicyAuthenticated", new object[] {
                        clientVersion,
                        clientId,
                        clientToken,
                        userId,
                        userToken,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature});
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetUserPolicyAuthenticated(int clientVersion, string clientId, string clientToken, string userId, string userToken, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUserPolicyAuthenticated", new object[] {
                        clientVersion,
                        clientId,
                        clientToken,
                        userId,
                        userToken,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetUserPolicyAuthenticated(System.IAsyncResult asyncResult, out int serverSnapshot, out byte[] serverSignature, out byte[] policies, out byte[] cert) {
            object[] results = this.EndInvoke(asyncResult);
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetUserPolicyAuthenticatedAsync(int clientVersion, string clientId, string clientToken, string userId, string userToken, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature) {
            this.GetUserPolicyAuthenticatedAsync(clientVersion, clientId, clientToken, userId, userToken, clientType, computerName, userName, clientSnapshot, clientSignature, null);
        }
        
        /// <remarks/>
        public void GetUserPolicyAuthenticatedAsync(int clientVersion, string clientId, string clientToken, string userId, string userToken, int clientType, string computerName, string userName, int clientSnapshot, byte[] clientSignature, object userState) {
            if ((this.GetUserPolicyAuthenticatedOperationCompleted == null)) {
                this.GetUserPolicyAuthenticatedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUserPolicyAuthenticatedOperationCompleted);
            }
            this.InvokeAsync("GetUserPolicyAuthenticated", new object[] {
                        clientVersion,
                        clientId,
                        clientToken,
                        userId,
                        userToken,
                        clientType,
                        computerName,
                        userName,
                        clientSnapshot,
                        clientSignature}, this.GetUserPolicyAuthenticatedOperationCompleted, userState);
        }
        
        private void OnGetUserPolicyAuthenticatedOperationCompleted(object arg) {
            if ((this.GetUserPolicyAuthenticatedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUserPolicyAuthenticatedCompleted(this, new GetUserPolicyAuthenticatedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDLPMachinePolicy", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetDLPMachinePolicy(int agentType, string agentVersion, string agentId, string agentAuthId, string agentAuthToken, string machineName, string userId, string userName, int agentSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] agentSignature, out int serverSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] serverSignature, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] policies, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] cert, out string publishConfig) {
            object[] results = this.Invoke("GetDLPMachinePolicy", new object[] {
                        agentType,
                        agentVersion,
                        agentId,
                        agentAuthId,
                        agentAuthToken,
                        machineName,
                        userId,
                        userName,
                        agentSnapshot,
                        agentSignature});
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            publishConfig = ((string)(results[5]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDLPMachinePolicy(int agentType, string agentVersion, string agentId, string agentAuthId, string agentAuthToken, string machineName, string userId, string userName, int agentSnapshot, byte[] agentSignature, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDLPMachinePolicy", new object[] {
                        agentType,
                        agentVersion,
                        agentId,
                        agentAuthId,
                        agentAuthToken,
                        machineName,
                        userId,
                        userName,
                        agentSnapshot,
                        agentSignature}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetDLPMachinePolicy(System.IAsyncResult asyncResult, out int serverSnapshot, out byte[] serverSignature, out byte[] policies, out byte[] cert, out string publishConfig) {
            object[] results = this.EndInvoke(asyncResult);
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            publishConfig = ((string)(results[5]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetDLPMachinePolicyAsync(int agentType, string agentVersion, string agentId, string agentAuthId, string agentAuthToken, string machineName, string userId, string userName, int agentSnapshot, byte[] agentSignature) {
            this.GetDLPMachinePolicyAsync(agentType, agentVersion, agentId, agentAuthId, agentAuthToken, machineName, userId, userName, agentSnapshot, agentSignature, null);
        }
        
        /// <remarks/>
        public void GetDLPMachinePolicyAsync(int agentType, string agentVersion, string agentId, string agentAuthId, string agentAuthToken, string machineName, string userId, string userName, int agentSnapshot, byte[] agentSignature, object userState) {
            if ((this.GetDLPMachinePolicyOperationCompleted == null)) {
                this.GetDLPMachinePolicyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDLPMachinePolicyOperationCompleted);
            }
            this.InvokeAsync("GetDLPMachinePolicy", new object[] {
                        agentType,
                        agentVersion,
                        agentId,
                        agentAuthId,
                        agentAuthToken,
                        machineName,
                        userId,
                        userName,
                        agentSnapshot,
                        agentSignature}, this.GetDLPMachinePolicyOperationCompleted, userState);
        }
        
        private void OnGetDLPMachinePolicyOperationCompleted(object arg) {
            if ((this.GetDLPMachinePolicyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDLPMachinePolicyCompleted(this, new GetDLPMachinePolicyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDLPUserPolicy", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetDLPUserPolicy(int agentType, string agentVersion, string agentId, string agentAuthId, string agentAuthToken, string machineName, string userId, string userAuthId, string userAuthToken, string userName, int agentSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] agentSignature, out int serverSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] serverSignature, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] policies, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] cert, out string publishConfig) {
            object[] results = this.Invoke("GetDLPUserPolicy", new object[] {
                        agentType,
                        agentVersion,
                        agentId,
                        agentAuthId,
                        agentAuthToken,
                        machineName,
                        userId,
                        userAuthId,
                        userAuthToken,
                        userName,
                        agentSnapshot,
                        agentSignature});
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            publishConfig = ((string)(results[5]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDLPUserPolicy(int agentType, string agentVersion, string agentId, string agentAuthId, string agentAuthToken, string machineName, string userId, string userAuthId, string userAuthToken, string userName, int agentSnapshot, byte[] agentSignature, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDLPUserPolicy", new object[] {
                        agentType,
                        agentVersion,
                        agentId,
                        agentAuthId,
                        agentAuthToken,
                        machineName,
                        userId,
                        userAuthId,
                        userAuthToken,
                        userName,
                        agentSnapshot,
                        agentSignature}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetDLPUserPolicy(System.IAsyncResult asyncResult, out int serverSnapshot, out byte[] serverSignature, out byte[] policies, out byte[] cert, out string publishConfig) {
            object[] results = this.EndInvoke(asyncResult);
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            publishConfig = ((string)(results[5]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetDLPUserPolicyAsync(int agentType, string agentVersion, string agentId, string agentAuthId, string agentAuthToken, string machineName, string userId, string userAuthId, string userAuthToken, string userName, int agentSnapshot, byte[] agentSignature) {
            this.GetDLPUserPolicyAsync(agentType, agentVersion, agentId, agentAuthId, agentAuthToken, machineName, userId, userAuthId, userAuthToken, userName, agentSnapshot, agentSignature, null);
        }
        
        /// <remarks/>
        public void GetDLPUserPolicyAsync(int agentType, string agentVersion, string agentId, string agentAuthId, string agentAuthToken, string machineName, string userId, string userAuthId, string userAuthToken, string userName, int agentSnapshot, byte[] agentSignature, object userState) {
            if ((this.GetDLPUserPolicyOperationCompleted == null)) {
                this.GetDLPUserPolicyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDLPUserPolicyOperationCompleted);
            }
            this.InvokeAsync("GetDLPUserPolicy", new object[] {
                        agentType,
                        agentVersion,
                        agentId,
                        agentAuthId,
                        agentAuthToken,
                        machineName,
                        userId,
                        userAuthId,
                        userAuthToken,
                        userName,
                        agentSnapshot,
                        agentSignature}, this.GetDLPUserPolicyOperationCompleted, userState);
        }
        
        private void OnGetDLPUserPolicyOperationCompleted(object arg) {
            if ((this.GetDLPUserPolicyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDLPUserPolicyCompleted(this, new GetDLPUserPolicyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDLPPolicies", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetDLPPolicies(int principalType, int agentType, string agentVersion, string endPointId, string endPointDisplayName, string userId, string userDisplayName, string[] requestedFeatures, int agentSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] agentSignature, out int serverSnapshot, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] serverSignature, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] policies, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] cert, out string publishConfig) {
            object[] results = this.Invoke("GetDLPPolicies", new object[] {
                        principalType,
                        agentType,
                        agentVersion,
                        endPointId,
                        endPointDisplayName,
                        userId,
                        userDisplayName,
                        requestedFeatures,
                        agentSnapshot,
                        agentSignature});
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            publishConfig = ((string)(results[5]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDLPPolicies(int principalType, int agentType, string agentVersion, string endPointId, string endPointDisplayName, string userId, string userDisplayName, string[] requestedFeatures, int agentSnapshot, byte[] agentSignature, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDLPPolicies", new object[] {
                        principalType,
                        agentType,
                        agentVersion,
                        endPointId,
                        endPointDisplayName,
                        userId,
                        userDisplayName,
                        requestedFeatures,
                        agentSnapshot,
                        agentSignature}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetDLPPolicies(System.IAsyncResult asyncResult, out int serverSnapshot, out byte[] serverSignature, out byte[] policies, out byte[] cert, out string publishConfig) {
            object[] results = this.EndInvoke(asyncResult);
            serverSnapshot = ((int)(results[1]));
            serverSignature = ((byte[])(results[2]));
            policies = ((byte[])(results[3]));
            cert = ((byte[])(results[4]));
            publishConfig = ((string)(results[5]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetDLPPoliciesAsync(int principalType, int agentType, string agentVersion, string endPointId, string endPointDisplayName, string userId, string userDisplayName, string[] requestedFeatures, int agentSnapshot, byte[] agentSignature) {
            this.GetDLPPoliciesAsync(principalType, agentType, agentVersion, endPointId, endPointDisplayName, userId, userDisplayName, requestedFeatures, agentSnapshot, agentSignature, null);
        }
        
        /// <remarks/>
        public void GetDLPPoliciesAsync(int principalType, int agentType, string agentVersion, string endPointId, string endPointDisplayName, string userId, string userDisplayName, string[] requestedFeatures, int agentSnapshot, byte[] agentSignature, object userState) {
            if ((this.GetDLPPoliciesOperationCompleted == null)) {
                this.GetDLPPoliciesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDLPPoliciesOperationCompleted);
            }
            this.InvokeAsync("GetDLPPolicies", new object[] {
                        principalType,
                        agentType,
                        agentVersion,
                        endPointId,
                        endPointDisplayName,
                        userId,
                        userDisplayName,
                        requestedFeatures,
                        agentSnapshot,
                        agentSignature}, this.GetDLPPoliciesOperationCompleted, userState);
        }
        
        private void OnGetDLPPoliciesOperationCompleted(object arg) {
            if ((this.GetDLPPoliciesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDLPPoliciesCompleted(this, new GetDLPPoliciesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
#pragma warning restore 1591
