// Stand-in for the application server that KPeConfi calls: it serves IKPeConfiWCF over net.tcp
// from one SQLite database in memory, filled from datos.sql. Run with mono:
// AppServer.exe [port] listens at net.tcp://localhost:PORT/KPeConfiWCF (8765 by default).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KPeConfiBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// One instance per session: it keeps the user that logged in and the company assigned.
    /// </summary>
    public class KPeConfiWCF : IKPeConfiWCF
    {
        private static SqliteConnection db;
        private string usuario;
        private object empresa;

        /// <summary>
        /// Runs sql with values bound as @p1, @p2, ... and the session's company as @EMPRESA; an
        /// SQL error goes back to the client as a fault with SQLite's message.
        /// </summary>
        private List<object[]> Run(string sql, IList<object> values, int count = -1)
        {
            List<object[]> rows = new List<object[]>();
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    cmd.Parameters.AddWithValue("@EMPRESA", empresa);
                    for (int i = 0; values != null && i < values.Count; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    }
                    try
                    {
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while ((count < 0 || rows.Count < count) && reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                            }
                        }
                    }
                    catch (SqliteException ex)
                    {
                        throw new FaultException(ex.Message);
                    }
                }
            }
            return rows;
        }

        private static string Quote(string provider)
        {
            return "\"" + provider.Replace("\"", "\"\"") + "\"";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            List<object[]> rows = Run("SELECT USUARIO, NOMBRE FROM USUARIOS WHERE USUARIO = @p1 AND CLAVE = @p2", pDataIN);
            if (rows.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            usuario = (string)rows[0][0];
            pDataOUT = rows[0];
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Run((string)pDataIN[0], new ArraySegment<object>(pDataIN, 1, pDataIN.Length - 1)).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Run("INSERT INTO SALIDAS VALUES (@p1, @p2, @p3)", new object[] { pStCodProg, usuario, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                List<object[]> rows = Run("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p1", new[] { pArrPrograma[i] });
                pDataOUT[i] = rows.Count == 0 ? "" : rows[0][0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams);
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public object AS_GetProviderNames()
        {
            List<string> names = Run("SELECT name FROM sqlite_master WHERE type = 'table'", null).ConvertAll(r => (string)r[0]);
            return string.Join(",", names);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Run("SELECT name FROM pragma_table_info(@p1)", new object[] { ProviderName }).ConvertAll(r => r[0]).ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> rows = Run(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Params, Count);
            RecsOut = rows.Count;
            return rows.ToArray<object>();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Run("SELECT * FROM " + Quote(ProviderName), null).Find(r => Convert.ToString(r[0]) == Convert.ToString(Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                string names = "@p1";
                for (int i = 2; i <= row.Length; i++)
                {
                    names += ", @p" + i;
                }
                try
                {
                    Run("INSERT INTO " + Quote(ProviderName) + " VALUES (" + names + ")", row);
                }
                catch (FaultException ex)
                {
                    errors.Add(ex.Message);
                    if (MaxErrors >= 0 && errors.Count > MaxErrors)
                    {
                        break;
                    }
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Run(CommandText, Params as object[]);
        }

        public static void Main(string[] args)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql")), db))
            {
                cmd.ExecuteNonQuery();
            }
            ServiceHost host = new ServiceHost(typeof(KPeConfiWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKPeConfiWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8765") + "/KPeConfiWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ArraysKnown(operation));
            }
            endpoint.Behaviors.Add(new FaultReply());
            host.Open();
            Console.WriteLine("KPeConfiWCF listening at " + endpoint.Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono's formatter passes no [ServiceKnownType] to the serializer of a synchronous operation,
    /// so object[] held in an object parameter or result is added here.
    /// </summary>
    public class ArraysKnown : DataContractSerializerOperationBehavior
    {
        public ArraysKnown(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    /// <summary>
    /// Mono sends a FaultException's message only for a declared FaultException&lt;T&gt;, and its
    /// fault replies carry no RelatesTo header, without which the client cannot match them to the
    /// request: this sends the fault as it was thrown and sets RelatesTo from the request's MessageId.
    /// </summary>
    public class FaultReply : IErrorHandler, IDispatchMessageInspector, IEndpointBehavior
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is FaultException ex)
            {
                fault = Message.CreateMessage(version, new FaultCode("Receiver"), ex.Message, ex.Action);
            }
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.Headers.RelatesTo == null)
            {
                reply.Headers.RelatesTo = (UniqueId)correlationState;
            }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
