// Stand-in for Midas.IAppServer, the interface of Borland's MIDAS type library that Delphi clients call
// through COM; no registry serves its interop assembly. Written from the members that KPePevre implements.
using System;

namespace Midas
{
    public interface IAppServer
    {
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData);
        Object AS_DataRequest(string ProviderName, Object Data);
        Object AS_GetProviderNames();
        Object AS_GetParams(string ProviderName, ref Object OwnerData);
        Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);
    }
}
