/*
 * Declares the COM-visible interface, under a fixed GUID, through which COM clients set the server
 * host and port, log in, and send loosely typed payloads for generic calls, SQL and program
 * lookups.
 */
using System;
using System.Runtime.InteropServices;

namespace KPePevreBD
{
    [Guid("5277C44A-7394-4613-8BD2-E4030F4A3C51")]
    [ComVisible(true)]
    public interface IKPePevre
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
