/*
 * Wraps each service operation as a synchronous SOAP call through SoapHttpClientProtocol.Invoke.
 * The arguments go out in parameter order, and the returned array holds the int result at index 0,
 * then the out values of the ref parameters in their order, which each method copies back. Login
 * is the only call sent without the auth header. Several operations form sessions named by a token
 * the server returns: history queries run Begin, GetItems, End, and downloads and transactions run
 * Begin, an HTTP transfer, then End under the same ID.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace VaultClientNetLib.ClientService {

    /// <summary>
    /// Proxy for the Vault web service (document/literal, wrapped). Its methods carry VaultLib's
    /// request and response types, which the client library works with; the namesake classes of
    /// this namespace are not used on the wire. Every call sends the session token in the VaultAuth
    /// header, which VaultConnection sets after Login.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VaultServiceSoap", Namespace=VaultService.Ns)]
    public class VaultService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Each SOAP action below is this namespace, a slash and the operation name, and the
        /// request and response elements use it too.
        /// </summary>
        internal const string Ns = "http://www.dorlaren.com/schemas/vault";

        /// <summary>
        /// This is read at every header-marked call, so setting it once covers all later calls on
        /// this proxy.
        /// </summary>
        public VaultLib.VaultAuth VaultAuthValue;

        public VaultService() {
            // This is a default endpoint; callers assign Url to reach another server.
            this.Url = "http://localhost/VaultService/VaultService.asmx";
        }

        /// <summary>
        /// The int returned by this and every other method is the operation's own result, which the
        /// proxy passes back unchecked for the caller to interpret.
        /// </summary>
        [SoapDocumentMethod(Ns + "/Login", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int Login(string login, string password, int accessLevel, ref string authToken) {
            // authToken is sent as well, because a ref parameter travels both ways in the wrapped
            // message; its incoming value is overwritten by results[1].
            object[] results = this.Invoke("Login", new object[] {login, password, accessLevel, authToken});
            authToken = ((string)(results[1]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/ListRepositories", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int ListRepositories(ref VaultLib.VaultRepositoryInfo[] repositories) {
            // Whatever array is passed in is replaced by the one returned; a null result is cast
            // to null.
            object[] results = this.Invoke("ListRepositories", new object[] {repositories});
            repositories = ((VaultLib.VaultRepositoryInfo[])(results[1]));
            return ((int)(results[0]));
        }

        /// <summary>
        /// The delta leads from baseRevision (0 for a client without a cached tree) to the
        /// repository's current revision.
        /// </summary>
        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/GetRepositoryStructure", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int GetRepositoryStructure(int repID, long baseRevision, ref VaultLib.VaultRepositoryDelta delta) {
            // For example, with a cached tree at revision 40 and the repository at 45,
            // baseRevision 40 asks only for the changes of revisions 41 to 45.
            object[] results = this.Invoke("GetRepositoryStructure", new object[] {repID, baseRevision, delta});
            delta = ((VaultLib.VaultRepositoryDelta)(results[1]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/GetRepositoryOptions", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int GetRepositoryOptions(int repID, ref VaultLib.VaultRepositoryOptions options) {
            // The options passed in only fill the request, and the server's copy replaces them.
            object[] results = this.Invoke("GetRepositoryOptions", new object[] {repID, options});
            options = ((VaultLib.VaultRepositoryOptions)(results[1]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/GetCheckOutList", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int GetCheckOutList(int repID, ref VaultLib.VaultCheckOutItem[] checkOuts) {
            object[] results = this.Invoke("GetCheckOutList", new object[] {repID, checkOuts});
            checkOuts = ((VaultLib.VaultCheckOutItem[])(results[1]));
            return ((int)(results[0]));
        }

        /// <summary>
        /// The list travels as two rows (names, values), the form VaultNameValueCollection reads.
        /// </summary>
        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/ListCloakedObjects", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int ListCloakedObjects(int repID, ref string[][] nameValues) {
            // For example, two cloaked objects come back as nameValues[0] holding both names and
            // nameValues[1] holding their values, with index i in one row pairing with index i in
            // the other.
            object[] results = this.Invoke("ListCloakedObjects", new object[] {repID, nameValues});
            nameValues = ((string[][])(results[1]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/CloakObject", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int CloakObject(int repID, string repositoryPath) {
            // No ref parameters here, so results carries only the int at index 0.
            object[] results = this.Invoke("CloakObject", new object[] {repID, repositoryPath});
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/UnCloakObject", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int UnCloakObject(int repID, string repositoryPath) {
            object[] results = this.Invoke("UnCloakObject", new object[] {repID, repositoryPath});
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/FindVersionsByCRCs", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int FindVersionsByCRCs(int repID, ref VaultLib.VaultVersionByCRCRequest[] requests) {
            // The same requests array goes out and comes back, and the caller reads the outcome
            // from the returned requests.
            object[] results = this.Invoke("FindVersionsByCRCs", new object[] {repID, requests});
            requests = ((VaultLib.VaultVersionByCRCRequest[])(results[1]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/BeginHistoryQuery", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int BeginHistoryQuery(VaultLib.VaultHistoryQueryRequest request, int rowLimit, ref int rowsRetrieved, ref string queryToken) {
            // rowsRetrieved and queryToken return at indexes 1 and 2; the token is what
            // GetHistoryQueryItems and EndHistoryQuery take.
            object[] results = this.Invoke("BeginHistoryQuery", new object[] {request, rowLimit, rowsRetrieved, queryToken});
            rowsRetrieved = ((int)(results[1]));
            queryToken = ((string)(results[2]));
            return ((int)(results[0]));
        }

        /// <summary>
        /// start and end are row indexes, both inclusive.
        /// </summary>
        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/GetHistoryQueryItems", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int GetHistoryQueryItems(string queryToken, int start, int end, ref VaultLib.VaultHistoryItem[] items) {
            // For example, with 120 rows retrieved, pages of 50 are start 0 to end 49, then 50 to
            // 99, then 100 to 119.
            object[] results = this.Invoke("GetHistoryQueryItems", new object[] {queryToken, start, end, items});
            items = ((VaultLib.VaultHistoryItem[])(results[1]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/EndHistoryQuery", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int EndHistoryQuery(string queryToken) {
            // This ends the session begun by BeginHistoryQuery under this token.
            object[] results = this.Invoke("EndHistoryQuery", new object[] {queryToken});
            return ((int)(results[0]));
        }

        /// <summary>
        /// The requests come back in the same order, each with its VaultResponseGetFile; the files
        /// themselves are then read over HTTP under downloadID.
        /// </summary>
        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/BeginDownloadFiles", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int BeginDownloadFiles(int repID, ref VaultLib.VaultRequestGetFile[] requests, ref string downloadID) {
            // Because the returned array keeps the sent order, index i still names the same file
            // afterwards.
            object[] results = this.Invoke("BeginDownloadFiles", new object[] {repID, requests, downloadID});
            requests = ((VaultLib.VaultRequestGetFile[])(results[1]));
            downloadID = ((string)(results[2]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/BeginDownloadLabelFiles", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int BeginDownloadLabelFiles(int repID, string labelItemPath, long labelID, ref VaultLib.VaultRequestGetFile[] requests, ref string downloadID) {
            // This is the same exchange as BeginDownloadFiles with the label item path and labelID
            // added, and its downloadID is closed by EndDownloadFiles in the same way.
            object[] results = this.Invoke("BeginDownloadLabelFiles", new object[] {repID, labelItemPath, labelID, requests, downloadID});
            requests = ((VaultLib.VaultRequestGetFile[])(results[1]));
            downloadID = ((string)(results[2]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/EndDownloadFiles", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int EndDownloadFiles(string downloadID) {
            // This closes the download session opened by either Begin call.
            object[] results = this.Invoke("EndDownloadFiles", new object[] {downloadID});
            return ((int)(results[0]));
        }

        /// <summary>
        /// The requests come back with their responses; file contents are then uploaded over HTTP
        /// under txID, one per response FileToken.
        /// </summary>
        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/BeginTx", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int BeginTx(int repID, ref VaultLib.VaultRequestItem[] requests, ref string txID, string comment) {
            // comment is sent last only because arguments follow the parameter list; it is input
            // only, while requests and txID return at 1 and 2.
            object[] results = this.Invoke("BeginTx", new object[] {repID, requests, txID, comment});
            requests = ((VaultLib.VaultRequestItem[])(results[1]));
            txID = ((string)(results[2]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/BeginTx_VSSImport", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int BeginTx_VSSImport(int repID, VaultLib.VaultDateTime importDate, int importUserID, ref VaultLib.VaultRequestItem[] requests, ref string txID, string comment) {
            // This is BeginTx with an import date and importing user ID sent ahead of the
            // requests.
            object[] results = this.Invoke("BeginTx_VSSImport", new object[] {repID, importDate, importUserID, requests, txID, comment});
            requests = ((VaultLib.VaultRequestItem[])(results[1]));
            txID = ((string)(results[2]));
            return ((int)(results[0]));
        }

        /// <summary>
        /// commit 1 commits the transaction, 0 rolls it back.
        /// </summary>
        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/EndTx", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int EndTx(string txID, ref long revID, ref VaultLib.VaultResponseItem[] responses, int commit, ref VaultLib.VaultDateTime txDate) {
            // Four values come back: the status at 0, then revID, responses and txDate at 1 to 3,
            // matching the order of the ref parameters.
            object[] results = this.Invoke("EndTx", new object[] {txID, revID, responses, commit, txDate});
            revID = ((long)(results[1]));
            responses = ((VaultLib.VaultResponseItem[])(results[2]));
            txDate = ((VaultLib.VaultDateTime)(results[3]));
            return ((int)(results[0]));
        }

        [SoapHeader("VaultAuthValue")]
        [SoapDocumentMethod(Ns + "/UndoCheckOut", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int UndoCheckOut(int repID, ref VaultLib.VaultRequestUndoCheckOut[] requests) {
            object[] results = this.Invoke("UndoCheckOut", new object[] {repID, requests});
            requests = ((VaultLib.VaultRequestUndoCheckOut[])(results[1]));
            return ((int)(results[0]));
        }
    }
}
