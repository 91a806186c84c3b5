/*
 * Client proxy for a SOAP license web service, built on SoapHttpClientProtocol and exposing one
 * operation, ActivateSerialNum, in blocking and Begin/End asynchronous forms. Each call packs its
 * arguments into an object array and sends them as a wrapped, literal document message. It then
 * unpacks the reply array, where index 0 holds the int return value and index 1 the returned Key.
 */
namespace VaultClientNetLib.VaultLicense {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="LicenseServiceSoap", Namespace="http://www.vendor.example/schemas/vaultlicense")]
    public class LicenseService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public LicenseService() {
            // This sets only a default endpoint; callers targeting another server must assign Url
            // after construction and before the first call.
            this.Url = "http://localhost/VaultLicense/LicenseService.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/schemas/vaultlicense/ActivateSerialNum", RequestNamespace="http://www.vendor.example/schemas/vaultlicense", ResponseNamespace="http://www.vendor.example/schemas/vaultlicense", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ActivateSerialNum(string AR, ref string Key) {
            object[] results = this.Invoke("ActivateSerialNum", new object[] {
                        AR,
                        Key});
            Key = ((string)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Key is sent by value here. The updated Key comes back only through
        /// EndActivateSerialNum's out parameter, which needs the IAsyncResult this returns.
        /// </summary>
        public System.IAsyncResult BeginActivateSerialNum(string AR, string Key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ActivateSerialNum", new object[] {
                        AR,
                        Key}, callback, asyncState);
        }
        
        public int EndActivateSerialNum(System.IAsyncResult asyncResult, out string Key) {
            object[] results = this.EndInvoke(asyncResult);
            Key = ((string)(results[1]));
            return ((int)(results[0]));
        }
    }
}
