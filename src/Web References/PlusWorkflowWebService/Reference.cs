#pragma warning disable 1591

namespace PlusWorkflowExport.PlusWorkflowWebService {
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ReleaseServiceSoapBinding", Namespace="urn:ReleaseService")]
    public partial class ReleaseService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public ReleaseService() {
            // Url comes from the application settings, so a caller aiming at another server must
            // set Url after construction.
            this.Url = global::PlusWorkflowExport.Properties.Settings.Default.PlusWorkflowExport_PlusWorkflowWebService_ReleaseService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:ReleaseService", ResponseNamespace="urn:ReleaseService")]
        [return: System.Xml.Serialization.SoapElementAttribute("LoginInSystemReturn")]
        public bool LoginInSystem(string userName, string password) {
            // The array must list the values in this method's parameter order, because Invoke
            // pairs them with the declared parameters by position.
            object[] results = this.Invoke("LoginInSystem", new object[] {
                        userName,
                        password});
            // The reply's one return part, named LoginInSystemReturn by the attribute above,
            // arrives as element 0 of results.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:ReleaseService", ResponseNamespace="urn:ReleaseService")]
        [return: System.Xml.Serialization.SoapElementAttribute("GetArchiveDocClassReturn")]
        public string[] GetArchiveDocClass(string userName) {
            object[] results = this.Invoke("GetArchiveDocClass", new object[] {
                        userName});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:ReleaseService", ResponseNamespace="urn:ReleaseService")]
        [return: System.Xml.Serialization.SoapElementAttribute("GetArchiveDocClassIndeciesReturn")]
        public string[] GetArchiveDocClassIndecies(string userName, string classId) {
            object[] results = this.Invoke("GetArchiveDocClassIndecies", new object[] {
                        userName,
                        classId});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:ReleaseService", ResponseNamespace="urn:ReleaseService")]
        [return: System.Xml.Serialization.SoapElementAttribute("GetIndexesMetaDataReturn")]
        public string[] GetIndexesMetaData() {
            // This call takes no arguments, so the metadata it returns is not tied to a user or a
            // class.
            object[] results = this.Invoke("GetIndexesMetaData", new object[0]);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:ReleaseService", ResponseNamespace="urn:ReleaseService")]
        [return: System.Xml.Serialization.SoapElementAttribute("SaveDocumentInArchiveReturn")]
        public int SaveDocumentInArchive(string userName, string classId, string fileName, string size, string pages, string description, string comment, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] content) {
            // The content travels base64-encoded inside the request, so the whole file sits in
            // memory and goes in one message. Size and pages are sent as strings.
            object[] results = this.Invoke("SaveDocumentInArchive", new object[] {
                        userName,
                        classId,
                        fileName,
                        size,
                        pages,
                        description,
                        comment,
                        content});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:ReleaseService", ResponseNamespace="urn:ReleaseService")]
        public void SaveIndeciesInArchive(string userName, string classId, string documentId, string[] indecies) {
            // No return part is declared, yet Invoke still waits for the reply before returning.
            this.Invoke("SaveIndeciesInArchive", new object[] {
                        userName,
                        classId,
                        documentId,
                        indecies});
        }
    }
}

#pragma warning restore 1591
