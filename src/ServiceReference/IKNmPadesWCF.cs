namespace KNmPadesBD.ServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPadesWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmPadesWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPadesWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPadesWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPadesWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPadesWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPadesWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPadesWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/AS_Execute", ReplyAction="http://kactus/IKNmPadesWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPadesWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/Generic", ReplyAction="http://kactus/IKNmPadesWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPadesWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPadesWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPadesWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPadesWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPadesWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadesWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPadesWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
