/*
 * Declares the COM-visible surface that KNmTraop implements and forwards to the remote service.
 * Parameters are typed Object so COM callers can pass variants, and the implementation casts them
 * to object[] arrays.
 */
using System;
using System.Runtime.InteropServices;


namespace KNmTraopBD
{
    [GuidAttribute("12E6A343-33FD-43D8-A0FD-245BBFDE466C")]
    [ComVisible(true)]
    public interface IAppServerBridge
    {
        void Set_Appserver(string server, string serviceName);
        /// <summary>
        /// A return of 1 means a failed login.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
