namespace ws.rosminzdrav.nsi
{
    [System.ServiceModel.ServiceContract(Namespace = "urn:service", ConfigurationName = "SOAPServPortType")]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface SOAPServPortType
    {
        [System.ServiceModel.OperationContract(Action = "urn:getServerTime", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat]
        [return: System.ServiceModel.MessageParameter(Name = "getServerTimeReturn")]
        getServerTimeResponse getServerTime(getServerTimeRequest request);

        [System.ServiceModel.OperationContract(Action = "urn:getRefbookList", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat]
        [return: System.ServiceModel.MessageParameter(Name = "getRefbookListReturn")]
        getRefbookListResponse getRefbookList(getRefbookListRequest request);

        [System.ServiceModel.OperationContract(Action = "urn:getVersionList", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat]
        [return: System.ServiceModel.MessageParameter(Name = "getVersionListReturn")]
        getVersionListResponse getVersionList(getVersionListRequest request);

        [System.ServiceModel.XmlSerializerFormat]
        [System.ServiceModel.OperationContract(Action = "urn:getRefbook", ReplyAction = "*")]
        [return: System.ServiceModel.MessageParameter(Name = "getRefbookReturn")]
        getRefbookResponse getRefbook(getRefbookRequest request);

        [System.ServiceModel.XmlSerializerFormat]
        [System.ServiceModel.OperationContract(Action = "urn:getRefbookParts", ReplyAction = "*")]
        [return: System.ServiceModel.MessageParameter(Name = "getRefbookPartsReturn")]
        getRefbookPartsResponse getRefbookParts(getRefbookPartsRequest request);

        [System.ServiceModel.XmlSerializerFormat]
        [System.ServiceModel.OperationContract(Action = "urn:getRefbookPartial", ReplyAction = "*")]
        [return: System.ServiceModel.MessageParameter(Name = "getRefbookPartialReturn")]
        getRefbookPartialResponse getRefbookPartial(getRefbookPartialRequest request);

        [System.ServiceModel.XmlSerializerFormat]
        [System.ServiceModel.OperationContract(Action = "urn:getRefbookUpdate", ReplyAction = "*")]
        [return: System.ServiceModel.MessageParameter(Name = "getRefbookUpdateReturn")]
        getRefbookUpdateResponse getRefbookUpdate(getRefbookUpdateRequest request);

        [System.ServiceModel.OperationContract(Action = "urn:getRefbookStructure", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat]
        [return: System.ServiceModel.MessageParameter(Name = "getRefbookStructureReturn")]
        getRefbookStructureResponse getRefbookStructure(getRefbookStructureRequest request);

        [System.ServiceModel.OperationContract(Action = "urn:getRecordHistory", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat]
        [return: System.ServiceModel.MessageParameter(Name = "getRecordHistoryReturn")]
        getRecordHistoryResponse getRecordHistory(getRecordHistoryRequest request);
    }
}
