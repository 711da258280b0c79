namespace BELLAREN.Api.BELLARENApiService {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class GenericExecuteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GenericExecuteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public object Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((object)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class checkSessionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public checkSessionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class GetSessionForNTMLUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetSessionForNTMLUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class WSSoapClient : System.ServiceModel.ClientBase<WSSoap>, WSSoap {
        
        private System.ServiceModel.ClientBase<WSSoap>.BeginOperationDelegate onBeginGenericExecuteDelegate;
        
        private System.ServiceModel.ClientBase<WSSoap>.EndOperationDelegate onEndGenericExecuteDelegate;

        private System.Threading.SendOrPostCallback onGenericExecuteCompletedDelegate;
        
        private System.ServiceModel.ClientBase<WSSoap>.BeginOperationDelegate onBegincheckSessionDelegate;
        
        private System.ServiceModel.ClientBase<WSSoap>.EndOperationDelegate onEndcheckSessionDelegate;
        
        private System.Threading.SendOrPostCallback oncheckSessionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<WSSoap>.BeginOperationDelegate onBeginGetSessionForNTMLUserDelegate;
        
        private System.ServiceModel.ClientBase<WSSoap>.EndOperationDelegate onEndGetSessionForNTMLUserDelegate;
        
        private System.Threading.SendOrPostCallback onGetSessionForNTMLUserCompletedDelegate;

        public event System.EventHandler<GenericExecuteCompletedEventArgs> GenericExecuteCompleted;
        
        public event System.EventHandler<checkSessionCompletedEventArgs> checkSessionCompleted;
        
        public event System.EventHandler<GetSessionForNTMLUserCompletedEventArgs> GetSessionForNTMLUserCompleted;
        
        public WSSoapClient() {
        }
        
#if NETFRAMEWORK
        public WSSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WSSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WSSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
#endif
        public WSSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public object GenericExecute(System.Guid sessionid, string fn, object[] args) {
            return base.Channel.GenericExecute(sessionid, fn, args);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGenericExecute(System.Guid sessionid, string fn, object[] args, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGenericExecute(sessionid, fn, args, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public object EndGenericExecute(System.IAsyncResult result) {
            return base.Channel.EndGenericExecute(result);
        }
        
        private System.IAsyncResult OnBeginGenericExecute(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid sessionid = ((System.Guid)(inValues[0]));
            string fn = ((string)(inValues[1]));
            object[] args = ((object[])(inValues[2]));
            return this.BeginGenericExecute(sessionid, fn, args, callback, asyncState);
        }
        
        private object[] OnEndGenericExecute(System.IAsyncResult result) {
            object retVal = this.EndGenericExecute(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGenericExecuteCompleted(object state) {
            if ((this.GenericExecuteCompleted != null)) {
                System.ServiceModel.ClientBase<WSSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<WSSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GenericExecuteCompleted(this, new GenericExecuteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GenericExecuteAsync(System.Guid sessionid, string fn, object[] args) {
            this.GenericExecuteAsync(sessionid, fn, args, null);
        }
        
        public void GenericExecuteAsync(System.Guid sessionid, string fn, object[] args, object userState) {
            if ((this.onBeginGenericExecuteDelegate == null)) {
                this.onBeginGenericExecuteDelegate = new System.ServiceModel.ClientBase<WSSoap>.BeginOperationDelegate(this.OnBeginGenericExecute);
            }
            if ((this.onEndGenericExecuteDelegate == null)) {
                this.onEndGenericExecuteDelegate = new System.ServiceModel.ClientBase<WSSoap>.EndOperationDelegate(this.OnEndGenericExecute);
            }
            if ((this.onGenericExecuteCompletedDelegate == null)) {
                this.onGenericExecuteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGenericExecuteCompleted);
            }
            base.InvokeAsync(this.onBeginGenericExecuteDelegate, new object[] {
                        sessionid,
                        fn,
                        args}, this.onEndGenericExecuteDelegate, this.onGenericExecuteCompletedDelegate, userState);
        }
        
        public string checkSession() {
            return base.Channel.checkSession();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegincheckSession(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegincheckSession(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndcheckSession(System.IAsyncResult result) {
            return base.Channel.EndcheckSession(result);
        }
        
        private System.IAsyncResult OnBegincheckSession(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BegincheckSession(callback, asyncState);
        }
        
        private object[] OnEndcheckSession(System.IAsyncResult result) {
            string retVal = this.EndcheckSession(result);
            return new object[] {
                    retVal};
        }
        
        private void OncheckSessionCompleted(object state) {
            if ((this.checkSessionCompleted != null)) {
                System.ServiceModel.ClientBase<WSSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<WSSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.checkSessionCompleted(this, new checkSessionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void checkSessionAsync() {
            this.checkSessionAsync(null);
        }
        
        public void checkSessionAsync(object userState) {
            if ((this.onBegincheckSessionDelegate == null)) {
                this.onBegincheckSessionDelegate = new System.ServiceModel.ClientBase<WSSoap>.BeginOperationDelegate(this.OnBegincheckSession);
            }
            if ((this.onEndcheckSessionDelegate == null)) {
                this.onEndcheckSessionDelegate = new System.ServiceModel.ClientBase<WSSoap>.EndOperationDelegate(this.OnEndcheckSession);
            }
            if ((this.oncheckSessionCompletedDelegate == null)) {
                this.oncheckSessionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OncheckSessionCompleted);
            }
            base.InvokeAsync(this.onBegincheckSessionDelegate, null, this.onEndcheckSessionDelegate, this.oncheckSessionCompletedDelegate, userState);
        }
        
        public string GetSessionForNTMLUser(string ssessionid) {
            return base.Channel.GetSessionForNTMLUser(ssessionid);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetSessionForNTMLUser(string ssessionid, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSessionForNTMLUser(ssessionid, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetSessionForNTMLUser(System.IAsyncResult result) {
            return base.Channel.EndGetSessionForNTMLUser(result);
        }
        
        private System.IAsyncResult OnBeginGetSessionForNTMLUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string ssessionid = ((string)(inValues[0]));
            return this.BeginGetSessionForNTMLUser(ssessionid, callback, asyncState);
        }
        
        private object[] OnEndGetSessionForNTMLUser(System.IAsyncResult result) {
            string retVal = this.EndGetSessionForNTMLUser(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetSessionForNTMLUserCompleted(object state) {
            if ((this.GetSessionForNTMLUserCompleted != null)) {
                System.ServiceModel.ClientBase<WSSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<WSSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetSessionForNTMLUserCompleted(this, new GetSessionForNTMLUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetSessionForNTMLUserAsync(string ssessionid) {
            this.GetSessionForNTMLUserAsync(ssessionid, null);
        }
        
        public void GetSessionForNTMLUserAsync(string ssessionid, object userState) {
            if ((this.onBeginGetSessionForNTMLUserDelegate == null)) {
                this.onBeginGetSessionForNTMLUserDelegate = new System.ServiceModel.ClientBase<WSSoap>.BeginOperationDelegate(this.OnBeginGetSessionForNTMLUser);
            }
            if ((this.onEndGetSessionForNTMLUserDelegate == null)) {
                this.onEndGetSessionForNTMLUserDelegate = new System.ServiceModel.ClientBase<WSSoap>.EndOperationDelegate(this.OnEndGetSessionForNTMLUser);
            }
            if ((this.onGetSessionForNTMLUserCompletedDelegate == null)) {
                this.onGetSessionForNTMLUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSessionForNTMLUserCompleted);
            }
            base.InvokeAsync(this.onBeginGetSessionForNTMLUserDelegate, new object[] {
                        ssessionid}, this.onEndGetSessionForNTMLUserDelegate, this.onGetSessionForNTMLUserCompletedDelegate, userState);
        }
    }
}
