// Stand-in for the city's ABRASF 2.04 NFS-e web service, which can't be reached here: it answers
// ConsultarLoteRps and ConsultarNfsePorRps on loopback, finding each reply in a data file of lots.
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace ws_nfse
{
    public static class Servidor
    {
        private const string NS = "http://www.abrasf.org.br/nfse.xsd";

        public static void Main(string[] args)
        {
            Inicia(args[0], args[1]);
            Console.WriteLine("Stand-in do web service NFS-e em " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Inicia(string prefixo, string arquivoDados)
        {
            XmlDocument dados = new XmlDocument();
            dados.Load(arquivoDados);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefixo);
            listener.Start();

            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Atende(listener.GetContext(), dados);
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();

            return listener;
        }

        private static void Atende(HttpListenerContext contexto, XmlDocument dados)
        {
            XmlDocument envelope = new XmlDocument();
            envelope.Load(contexto.Request.InputStream);

            XmlDocument pedido = new XmlDocument();
            pedido.LoadXml(envelope.GetElementsByTagName("nfseDadosMsg", "*")[0].InnerText);

            string operacao = envelope.GetElementsByTagName("Body", "*")[0].FirstChild.LocalName.Replace("Request", "");
            string cpfCnpj = (pedido.GetElementsByTagName("Cnpj", NS)[0] ?? pedido.GetElementsByTagName("Cpf", NS)[0])?.InnerText;
            string saida = operacao == "ConsultarLoteRps"
                ? ConsultaLote(dados, cpfCnpj, pedido.GetElementsByTagName("Protocolo", NS)[0]?.InnerText)
                : ConsultaRps(dados, cpfCnpj, (XmlElement)pedido.GetElementsByTagName("IdentificacaoRps", NS)[0]);

            Responde(contexto, "<" + operacao + "Response xmlns=\"http://nfse.abrasf.org.br\"><outputXML>" + SecurityElement.Escape(saida) + "</outputXML></" + operacao + "Response>");
        }

        private static void Responde(HttpListenerContext contexto, string corpo)
        {
            byte[] dados = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + corpo + "</soap:Body></soap:Envelope>");

            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.OutputStream.Write(dados, 0, dados.Length);
            contexto.Response.Close();
        }

        private static string ConsultaLote(XmlDocument dados, string cpfCnpj, string protocolo)
        {
            foreach (XmlElement lote in dados.GetElementsByTagName("Lote", NS))
            {
                if (lote.GetAttribute("Prestador") == cpfCnpj && lote.GetAttribute("Protocolo") == protocolo)
                {
                    return "<ConsultarLoteRpsResposta xmlns=\"" + NS + "\"><Situacao>" + lote.GetAttribute("Situacao") + "</Situacao>" + lote["ListaNfse", NS]?.OuterXml + lote["ListaMensagemRetorno", NS]?.OuterXml + "</ConsultarLoteRpsResposta>";
                }
            }

            return "<ConsultarLoteRpsResposta xmlns=\"" + NS + "\"><Situacao>1</Situacao>" + Mensagem("E86", "Número do protocolo " + protocolo + " inexistente para o prestador.", "Confira o protocolo de recebimento do lote.") + "</ConsultarLoteRpsResposta>";
        }

        private static string ConsultaRps(XmlDocument dados, string cpfCnpj, XmlElement rps)
        {
            foreach (XmlElement lote in dados.GetElementsByTagName("Lote", NS))
            {
                foreach (XmlElement comp in lote.GetElementsByTagName("CompNfse", NS))
                {
                    XmlElement identificacao = (XmlElement)comp.GetElementsByTagName("IdentificacaoRps", NS)[0];
                    bool igual = lote.GetAttribute("Prestador") == cpfCnpj;

                    foreach (string campo in new[] { "Numero", "Serie", "Tipo" })
                    {
                        igual &= identificacao[campo, NS].InnerText == rps[campo, NS].InnerText;
                    }

                    if (igual)
                    {
                        return "<ConsultarNfseRpsResposta xmlns=\"" + NS + "\">" + comp.OuterXml + "</ConsultarNfseRpsResposta>";
                    }
                }
            }

            return "<ConsultarNfseRpsResposta xmlns=\"" + NS + "\">" + Mensagem("E4", "Esse RPS não foi enviado para a nossa base de dados.", "Confira a identificação do RPS e do prestador.") + "</ConsultarNfseRpsResposta>";
        }

        private static string Mensagem(string codigo, string mensagem, string correcao)
        {
            return "<ListaMensagemRetorno><MensagemRetorno><Codigo>" + codigo + "</Codigo><Mensagem>" + SecurityElement.Escape(mensagem) + "</Mensagem><Correcao>" + correcao + "</Correcao></MensagemRetorno></ListaMensagemRetorno>";
        }
    }
}
