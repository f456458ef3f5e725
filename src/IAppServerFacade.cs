/*
 * Declares the COM-visible contract, under a fixed GUID, that KNmRcNSw implements beside
 * Midas.IAppServer: choosing the server, logging in and seven further calls whose inputs and
 * outputs travel as object values and out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRcNSwBD
{
    [ComVisible(true)]
    [Guid("BDCF6EA3-7EA7-4B70-B8F3-96E3362EB3B7")]
    public interface IAppServerFacade
    {
        void Set_Appserver(string server, string service);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
