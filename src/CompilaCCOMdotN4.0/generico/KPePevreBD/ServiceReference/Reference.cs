using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KPePevreBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKPePevreWCF", SessionMode = SessionMode.Required)]
    public interface IKPePevreWCF
    {
        [OperationContract(Action = "http://kactus/IKPePevreWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKPePevreWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/AS_GetRecords", ReplyAction = "http://kactus/IKPePevreWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/AS_DataRequest", ReplyAction = "http://kactus/IKPePevreWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKPePevreWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKPePevreWCF/AS_GetParams", ReplyAction = "http://kactus/IKPePevreWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/AS_RowRequest", ReplyAction = "http://kactus/IKPePevreWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/AS_Execute", ReplyAction = "http://kactus/IKPePevreWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/ProgramLogin", ReplyAction = "http://kactus/IKPePevreWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/Generic", ReplyAction = "http://kactus/IKPePevreWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKPePevreWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKPePevreWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKPePevreWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKPePevreWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/GenerarRMT", ReplyAction = "http://kactus/IKPePevreWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKPePevreWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKPePevreWCF/EjecutarSQL", ReplyAction = "http://kactus/IKPePevreWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
