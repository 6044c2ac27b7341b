// Does the integrator's part: creates the plug-in, reads the request file named on the command
// line and calls the operation named there, then prints what comes back.
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;
using plugins;

namespace exemplo
{
    public static class Program
    {
        /// <summary>
        /// Returns 2 when no operation is named, 1 when anything throws, and 0 after printing the
        /// reply. A missing file or URL argument fails on the args index inside the try, so it also
        /// ends in exit code 1.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("uso: exemplo.exe <operação> [<pedido.xml> [<url>]]");
                return 2;
            }

            try
            {
                // One instance serves both groups of cases: interface calls for the queries and,
                // through the cast on the next line, the Converte methods that IPluginSolucao does
                // not declare.
                IPluginSolucao plugin = new plugin_talnedex_rtc();
                plugin_talnedex_rtc conversor = (plugin_talnedex_rtc)plugin;
                // homologacao stays null unless RetornaURLs fills it, so the second output line
                // appears only for that operation.
                string resposta = "", homologacao = null;

                // Names match exactly and case-sensitively. The query cases read args[1] as the
                // request file and pass args[2] as the URL with no certificate. The Converte cases
                // only print the converted object as XML.
                switch (args[0])
                {
                    case "Versao":
                        plugin.Versao(ref resposta);
                        break;
                    case "RetornaURLs":
                        plugin.RetornaURLs(ref resposta, ref homologacao);
                        break;
                    case "BeltaroConsultarLoteRps":
                        plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
                        break;
                    case "BeltaroConsultarNfseRps":
                        plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], null, ref resposta);
                        break;
                    case "BeltaroConsultarNfse":
                        plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(args[1]), args[2], null, ref resposta);
                        break;
                    case "ConverteEnviarLoteRpsEnvio":
                        resposta = Escreve(conversor.ConverteEnviarLoteRpsEnvio(Le<BeltaroEnviarLoteRpsEnvio>(args[1])));
                        break;
                    case "ConverteCancelarNfseEnvio":
                        resposta = Escreve(conversor.ConverteCancelarNfseEnvio(Le<BeltaroCancelarNfseEnvio>(args[1])));
                        break;
                    case "ConverteConsultarNfseEnvio":
                        resposta = Escreve(conversor.ConverteConsultarNfseEnvio(Le<BeltaroConsultarNfseEnvio>(args[1])));
                        break;
                    default:
                        // Thrown inside the try, so an unknown name also ends in the ERRO message
                        // and exit code 1.
                        throw new ArgumentException("operação desconhecida: " + args[0]);
                }

                Console.WriteLine(resposta);

                if (homologacao != null)
                {
                    Console.WriteLine(homologacao);
                }

                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERRO: " + e);
                return 1;
            }
        }

        /// <summary>
        /// The root element of the file must be the one XmlSerializer expects for T; otherwise
        /// Deserialize throws and Main reports it.
        /// </summary>
        public static T Le<T>(string arquivo)
        {
            using (FileStream leitor = File.OpenRead(arquivo))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }

        /// <summary>
        /// Serializes with the runtime type, so element names come from whatever class the
        /// converter returned. The bytes are decoded as UTF-8 into the string Main prints.
        /// </summary>
        public static string Escreve(object pedido)
        {
            MemoryStream str = new MemoryStream();

            new XmlSerializer(pedido.GetType()).Serialize(str, pedido);

            return Encoding.UTF8.GetString(str.ToArray());
        }
    }
}
