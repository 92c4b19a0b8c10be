/*
 * Declares the COM-visible contract that KPeConfi implements: channel setup through Set_Appserver,
 * login, and remote operations whose array arguments arrive as plain object values and are cast to
 * object[] by the implementation before reaching the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KPeConfiBD
{
    [ComVisible(true)]
    [Guid("E99AE45D-1985-4B78-9ED8-EA90F75420D2")]
    public interface IKPeConfi
    {
        void Set_Appserver(string serverAddress, string serviceName);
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
