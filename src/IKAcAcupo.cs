/*
 * Declares the contract that COM clients use for KAcAcupo: choosing the server, logging in, and
 * calls whose arguments are passed as Object or out Object and are cast by KAcAcupo to object
 * arrays before they go to the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KAcAcupoBD
{
    [Guid("315E2BA9-366A-4AAA-B667-2EADD5957B08"), ComVisible(true)] public interface IKAcAcupo
    {
        void Set_Appserver(String hostPort, String service);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
