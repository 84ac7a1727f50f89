/*
 * Lists the COM-visible calls the client class offers next to its IAppServer members.
 * Set_Appserver must run first, because every other call goes through the channel that it opens.
 */
using System;
using System.Runtime.InteropServices;

namespace ProgramAccess
{
    [Guid("7F70CCC5-A6A4-4951-93E7-DF6BC902A379"), ComVisible(true)]
    public interface IProgramAccess
    {
        void Set_Appserver(string host, string port);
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
