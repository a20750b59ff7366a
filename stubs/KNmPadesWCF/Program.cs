// Stand-in for the WCF application server behind IKNmPadesWCF, which can't be had here: a plain
// console host run with Mono that answers from what it receives, with one service instance per
// session. Start: mono KNmPadesWCF.exe PORT USER PASSWORD; it runs until its standard input closes,
// and a number read there makes each later reply wait that many milliseconds, as a slow server.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KNmPadesBD.ServiceReference;

namespace KNmPadesWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servidor : IKNmPadesWCF
    {
        public static string Usuario, Clave;
        public static int Demora;
        private bool iniciada;
        private readonly List<string> proveedores = new List<string>();

        /// <summary>
        /// Prints the call with what came in; every call but ProgramLogin needs a logged-in session.
        /// </summary>
        private void Entrada(string operacion, params object[] valores)
        {
            Console.WriteLine(operacion + " " + Texto(valores));
            System.Threading.Thread.Sleep(Demora);
            if (!iniciada && operacion != "ProgramLogin")
                throw new FaultException("Sesión no iniciada");
        }

        private void Proveedor(string operacion, string ProviderName, params object[] valores)
        {
            Entrada(operacion, new object[] { ProviderName }.Concat(valores).ToArray());
            if (!proveedores.Contains(ProviderName))
                proveedores.Add(ProviderName);
        }

        private static string Texto(object valor)
        {
            var arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{ " + string.Join(", ", arreglo.Select(Texto)) + " }";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Proveedor("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Proveedor("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            RecsOut = Params.Length;
            return new object[] { ProviderName, Count, Options, CommandText, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Proveedor("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Entrada("AS_GetProviderNames");
            return string.Join(",", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Proveedor("AS_GetParams", ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Proveedor("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Proveedor("AS_Execute", ProviderName, CommandText, Params);
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Entrada("ProgramLogin", pDataIN[0]);
            iniciada = Usuario.Equals(pDataIN[0]) && Clave.Equals(pDataIN[1]);
            pDataOUT = iniciada ? new object[] { pDataIN[0], OperationContext.Current.SessionId } : null;
            pStError = iniciada ? "" : "Usuario o clave no válidos";
            return iniciada ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Entrada("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Entrada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Entrada("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Entrada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Entrada("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Entrada("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Entrada("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    /// <summary>
    /// Mono's fault replies carry no RelatesTo header, so the client would never match them: the
    /// fault is built here from the exception's message and tied to the request's MessageId. Its
    /// code is named, since Mono can't write the empty name of the default one.
    /// </summary>
    public class Fallas : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error) { return true; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var falla = MessageFault.CreateFault(new FaultCode("Receiver"), error.Message);
            fault = Message.CreateMessage(version, falla, "http://schemas.microsoft.com/net/2005/12/windowscommunicationfoundation/dispatcher/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
                despachador.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }

    /// <summary>
    /// Gives each operation's serializer object[] as a known type.
    /// </summary>
    public class ConArreglos : DataContractSerializerOperationBehavior
    {
        public ConArreglos(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            Servidor.Usuario = args[1];
            Servidor.Clave = args[2];
            var host = new ServiceHost(typeof(Servidor));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmPadesWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/KNmPadesWCF");
            // Mono ignores [ServiceKnownType] on operations, so object[] inside an object is given here.
            foreach (var operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new ConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new Fallas());
            host.Open();
            Console.WriteLine("KNmPadesWCF escuchando en " + endpoint.Address);
            string linea;
            while ((linea = Console.ReadLine()) != null)
                if (int.TryParse(linea, out Servidor.Demora))
                    Console.WriteLine("Demora " + linea);
            host.Abort();
        }
    }
}
