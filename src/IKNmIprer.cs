/*
 * Declares a COM-visible interface, pinned to a fixed GUID, with the login, server-date, SQL and
 * processing calls a COM client can make.
 */
namespace KNmIprerBD
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("3B06F3F2-2F3A-4D71-87A6-CE1971D5AF32")]
    public interface IKNmIprer
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Array arguments are typed object so COM can pass them as variants. The implementation
        /// casts them to object[], so an incompatible value raises an error.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int procesar(object pDataIn,out object pDataOut , out string pStError);
        int progreso(object pDataIn, out object pDataOut, out string pStError);

    }
}
