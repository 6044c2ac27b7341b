// The integrator's common code that its plug-ins call: the plug-in interface, the log, the
// per-prestador settings, XML helpers, the schema check and the standard replies.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using nfsetipos;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        public static void WriteLine(string texto)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "integrador.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + texto + Environment.NewLine);
        }
    }

    public static class Funcoes
    {
        public static class FunGenericas
        {
            /// <summary>
            /// The setting "chave" of the prestador whose CPF/CNPJ is given, from configurador.xml
            /// beside the program; empty when the prestador or the key has no entry.
            /// </summary>
            public static string BuscaComplementosConfigurador(string cpfCnpj, string chave)
            {
                XmlDocument configurador = new XmlDocument();
                configurador.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configurador.xml"));

                foreach (XmlElement prestador in configurador.GetElementsByTagName("Prestador"))
                {
                    if (prestador.GetAttribute("CpfCnpj") == cpfCnpj)
                    {
                        return prestador[chave]?.InnerText ?? "";
                    }
                }

                return "";
            }

            public static XmlDocument CriaXmlDocument(string xml)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc;
            }
        }
    }

    public static class ValidadorXml
    {
        /// <summary>
        /// Checks the document against the XSD beside the program; throws with every validation
        /// message when it fails.
        /// </summary>
        public static void ValidaXML(string ns, string xsdFileName, XmlDocument doc)
        {
            string erros = "";

            doc.Schemas.Add(ns, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, xsdFileName));
            doc.Validate((sender, e) => erros += e.Message + " ");

            if (erros != "")
            {
                throw new XmlSchemaValidationException("XML inválido (" + xsdFileName + "): " + erros);
            }
        }
    }

    public static class Rotinas
    {
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno>" +
                "<Codigo>E999</Codigo><Mensagem>Operação " + operacao + " não implementada para este município.</Mensagem>" +
                "<Correcao>Consulte a NFS-e no portal do município.</Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }
}
