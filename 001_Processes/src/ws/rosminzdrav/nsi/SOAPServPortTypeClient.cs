// The client proxy of the NSI SOAP service (SOAPServPortType): the request and response messages,
// the Map node, and the client whose address comes from the NsiServiceUrl setting.
using System.Configuration;
using System.ServiceModel;
using System.Xml.Serialization;

namespace ws.rosminzdrav.nsi
{
    /// <summary>A node of an answer: a key and a value, or child nodes.</summary>
    [XmlType(Namespace = "urn:service")]
    public class Map
    {
        /// <summary>
        /// With the Unqualified form, the key, value and children elements carry no namespace,
        /// although the Map type itself is declared in urn:service.
        /// </summary>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string key;
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string value;
        /// <summary>
        /// For the XML serializer this is a children element that wraps one unqualified item
        /// element per child Map, so nodes can nest to any depth. The initializer gives every Map
        /// built by its constructor an empty array rather than null. The serializer also calls that
        /// constructor, so a node with no children element keeps zero children.
        /// </summary>
        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] children = new Map[0];
    }

    /// <summary>
    /// IsWrapped puts the message body inside a getServerTime element in urn:service. This request
    /// has no members, so that wrapper element is sent empty.
    /// </summary>
    [MessageContract(WrapperName = "getServerTime", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getServerTimeRequest
    {
    }

    [MessageContract(WrapperName = "getServerTimeResponse", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getServerTimeResponse
    {
        /// <summary>
        /// Namespace "" leaves the getServerTimeReturn element unqualified inside the wrapper. Each
        /// item element in it is read as one Map.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] getServerTimeReturn;
    }

    [MessageContract(WrapperName = "getRefbookList", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookListRequest
    {
        /// <summary>
        /// Namespace "" leaves userKey unqualified inside the urn:service wrapper, and Order 0
        /// makes it the first child element.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string userKey;
        /// <summary>
        /// The client methods below build requests through the full constructor. The parameterless
        /// one is there for serialization.
        /// </summary>
        public getRefbookListRequest() { }
        public getRefbookListRequest(string userKey) { this.userKey = userKey; }
    }

    [MessageContract(WrapperName = "getRefbookListResponse", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookListResponse
    {
        /// <summary>
        /// This field stays null if an answer holds no getRefbookListReturn element, and
        /// getRefbookList hands it back unchanged. In that case callers get null, not an empty
        /// array.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] getRefbookListReturn;
    }

    [MessageContract(WrapperName = "getVersionList", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getVersionListRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string userKey;
        /// <summary>
        /// The Order values fix the sequence inside the wrapper: userKey first, then refbookCode.
        /// Every request below keeps userKey at 0 and refbookCode at 1.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1)]
        public string refbookCode;
        public getVersionListRequest() { }
        public getVersionListRequest(string userKey, string refbookCode) { this.userKey = userKey; this.refbookCode = refbookCode; }
    }

    [MessageContract(WrapperName = "getVersionListResponse", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getVersionListResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] getVersionListReturn;
    }

    [MessageContract(WrapperName = "getRefbook", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string userKey;
        [MessageBodyMember(Namespace = "", Order = 1)]
        public string refbookCode;
        /// <summary>
        /// version is the third element and is sent as the string the caller gives, with no parsing
        /// here.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2)]
        public string version;
        public getRefbookRequest() { }
        public getRefbookRequest(string userKey, string refbookCode, string version) { this.userKey = userKey; this.refbookCode = refbookCode; this.version = version; }
    }

    [MessageContract(WrapperName = "getRefbookResponse", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] getRefbookReturn;
    }

    /// <summary>
    /// This request has the same three members and order as getRefbookRequest; only the wrapper
    /// name differs.
    /// </summary>
    [MessageContract(WrapperName = "getRefbookParts", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookPartsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string userKey;
        [MessageBodyMember(Namespace = "", Order = 1)]
        public string refbookCode;
        [MessageBodyMember(Namespace = "", Order = 2)]
        public string version;
        public getRefbookPartsRequest() { }
        public getRefbookPartsRequest(string userKey, string refbookCode, string version) { this.userKey = userKey; this.refbookCode = refbookCode; this.version = version; }
    }

    [MessageContract(WrapperName = "getRefbookPartsResponse", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookPartsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] getRefbookPartsReturn;
    }

    [MessageContract(WrapperName = "getRefbookPartial", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookPartialRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string userKey;
        [MessageBodyMember(Namespace = "", Order = 1)]
        public string refbookCode;
        [MessageBodyMember(Namespace = "", Order = 2)]
        public string version;
        /// <summary>
        /// part is the fourth element and, like the other members, a string. The caller must format
        /// a part number, so part 2 is sent as "2".
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 3)]
        public string part;
        public getRefbookPartialRequest() { }
        public getRefbookPartialRequest(string userKey, string refbookCode, string version, string part) { this.userKey = userKey; this.refbookCode = refbookCode; this.version = version; this.part = part; }
    }

    [MessageContract(WrapperName = "getRefbookPartialResponse", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookPartialResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] getRefbookPartialReturn;
    }

    /// <summary>
    /// This request has the same userKey, refbookCode and version sequence, under a
    /// getRefbookUpdate wrapper.
    /// </summary>
    [MessageContract(WrapperName = "getRefbookUpdate", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookUpdateRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string userKey;
        [MessageBodyMember(Namespace = "", Order = 1)]
        public string refbookCode;
        [MessageBodyMember(Namespace = "", Order = 2)]
        public string version;
        public getRefbookUpdateRequest() { }
        public getRefbookUpdateRequest(string userKey, string refbookCode, string version) { this.userKey = userKey; this.refbookCode = refbookCode; this.version = version; }
    }

    [MessageContract(WrapperName = "getRefbookUpdateResponse", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookUpdateResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] getRefbookUpdateReturn;
    }

    /// <summary>
    /// This request has the same three members again, under a getRefbookStructure wrapper.
    /// </summary>
    [MessageContract(WrapperName = "getRefbookStructure", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookStructureRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string userKey;
        [MessageBodyMember(Namespace = "", Order = 1)]
        public string refbookCode;
        [MessageBodyMember(Namespace = "", Order = 2)]
        public string version;
        public getRefbookStructureRequest() { }
        public getRefbookStructureRequest(string userKey, string refbookCode, string version) { this.userKey = userKey; this.refbookCode = refbookCode; this.version = version; }
    }

    [MessageContract(WrapperName = "getRefbookStructureResponse", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRefbookStructureResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] getRefbookStructureReturn;
    }

    [MessageContract(WrapperName = "getRecordHistory", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRecordHistoryRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string userKey;
        [MessageBodyMember(Namespace = "", Order = 1)]
        public string refbookCode;
        /// <summary>
        /// recordId takes the third place that version holds in the refbook requests.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2)]
        public string recordId;
        public getRecordHistoryRequest() { }
        public getRecordHistoryRequest(string userKey, string refbookCode, string recordId) { this.userKey = userKey; this.refbookCode = refbookCode; this.recordId = recordId; }
    }

    [MessageContract(WrapperName = "getRecordHistoryResponse", WrapperNamespace = "urn:service", IsWrapped = true)]
    public class getRecordHistoryResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Map[] getRecordHistoryReturn;
    }

    /// <summary>
    /// Each method below wraps its arguments in the matching request message, calls the contract
    /// through Channel and unwraps the single Map[] member of the response.
    /// </summary>
    public class SOAPServPortTypeClient : ClientBase<SOAPServPortType>
    {
        /// <summary>
        /// BasicHttpBinding accepts at most 65,536 bytes per message by default; raising the limit
        /// to int.MaxValue lets large answers through. The address is read once, here. Without an
        /// NsiServiceUrl setting, the null address makes EndpointAddress throw, so the client
        /// cannot be built.
        /// </summary>
        public SOAPServPortTypeClient()
            : base(new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress(ConfigurationManager.AppSettings["NsiServiceUrl"]))
        {
        }

        /// <summary>
        /// The call is synchronous. A SOAP fault or a transport failure comes back from Channel as
        /// an exception, not as a return value.
        /// </summary>
        public Map[] getRefbookList(string userKey) => Channel.getRefbookList(new getRefbookListRequest(userKey)).getRefbookListReturn;

        /// <summary>
        /// Arguments go out unchanged, null included. The result is the return array of the
        /// response exactly as it was deserialized.
        /// </summary>
        public Map[] getVersionList(string userKey, string refbookCode) => Channel.getVersionList(new getVersionListRequest(userKey, refbookCode)).getVersionListReturn;

        /// <summary>
        /// This sends userKey, refbookCode and version in that order and returns the
        /// getRefbookReturn nodes.
        /// </summary>
        public Map[] getRefbook(string userKey, string refbookCode, string version) => Channel.getRefbook(new getRefbookRequest(userKey, refbookCode, version)).getRefbookReturn;

        /// <summary>
        /// This takes the same arguments as getRefbook; only the message pair used differs.
        /// </summary>
        public Map[] getRefbookParts(string userKey, string refbookCode, string version) => Channel.getRefbookParts(new getRefbookPartsRequest(userKey, refbookCode, version)).getRefbookPartsReturn;

        /// <summary>
        /// part travels as text, so callers pass something like getRefbookPartial(key, code,
        /// version, "2") rather than a number.
        /// </summary>
        public Map[] getRefbookPartial(string userKey, string refbookCode, string version, string part) => Channel.getRefbookPartial(new getRefbookPartialRequest(userKey, refbookCode, version, part)).getRefbookPartialReturn;
    }
}
