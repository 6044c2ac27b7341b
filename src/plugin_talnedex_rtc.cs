/*
 * Converts the integrator's generic NFS-e request objects into one web service's schema types,
 * sends them, and rebuilds the service's replies as the generic response XML. The two query
 * operations that contact the service follow one path. They read the provider's TLS option from
 * the configurator, convert the request with the matching Converte* method, and serialize it with
 * XmlSerializer. The request is then logged, validated against a local schema and posted with a
 * fixed header through the service proxy. Values are picked out of the raw reply by tag name and
 * concatenated into the answer string returned through a ref parameter. The TLS option changes
 * ServicePointManager settings, which are process-wide and persist for later calls.
 */
using nfsecomum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Linq;
using System.Xml.Serialization;
using nfsetipos;
using proxy_ourinhos_prod;

namespace plugins
{
    using nfse_talnedex_rtc;

    /// <summary>
    /// Implements IPluginSolucao and holds no instance fields. Each call depends only on its
    /// arguments, the configurator lookups and the static ServicePointManager settings.
    /// </summary>
    public class plugin_talnedex_rtc : IPluginSolucao
    {
        /// <summary>
        /// Handed back by Versao. VERSAO below is only written to the log at the start of each
        /// operation.
        /// </summary>
        private const string VERSAONOVA = "1";
        private const string VERSAO = "v1 12/01/2025";
        /// <summary>
        /// Sent unchanged as nfseCabecMsg with every request. Its 2.04 layout matches the versao
        /// that ConverteEnviarLoteRpsEnvio sets on LoteRps.
        /// </summary>
        private const string CABECALHO = "<cabecalho versao=\"2.04\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>2.04</versaoDados></cabecalho>";
        /// <summary>
        /// Target namespace passed with the schema file name when validating outgoing XML.
        /// </summary>
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";

        public void Versao(ref string versao)
        {
            // Overwrites whatever the caller passed in.
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Retorna URL de Prod e Homologação
        /// </summary>
        /// <param name="producao"></param>
        /// <param name="homologacao"></param>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            // Both addresses are fixed; the method reads nothing and only writes its two ref
            // parameters.
            producao = "https://iss.MUNICIPIO.UF.gov.br:4431/Services/Nfse204.asmx";
            homologacao = "https://iss.MUNICIPIO.UF.gov.br:4431/Homologacao/Services/Nfse204.asmx";
        }
        /// <summary>
        /// Accepts the server certificate only when there are no SSL policy errors at all.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The subject is logged before the decision, so it appears in the log whether the
            // check passes or fails; certificate is dereferenced here.
            Log.WriteLine("Validando certificado: " + certificate.GetName());

            // This callback is installed only when UsaProtocoloTLS is sim, and it then stays
            // installed for the rest of the process.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Queries the result of a submitted lot by its protocol. resposta ends up in one of three
        /// shapes: a ListaNfse with one CompNfse per returned note, a ListaMensagemRetorno of code
        /// and message pairs, or an E99 message built from an exception raised while reading the
        /// reply.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // VERSAO marks which build of the plugin produced the log entries that follow.
            Log.WriteLine("plugin_talnedex_rtc BeltaroConsultarLoteRps " + VERSAO);

            // Per-provider setting looked up by the provider's CPF/CNPJ. It is compared below with
            // sim ignoring case; any other value, including an empty one, leaves the TLS settings
            // untouched.
            String UsaProtocoloTLS = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "UsaProtocoloTLS");

            // Only the provider identification and the protocol are carried over.
            nfse_talnedex_rtc.ConsultarLoteRpsEnvio dest = ConverteConsultarLoteRpsEnvio(envio);

            // The capacity only presizes the buffer; the stream still grows if the serialized
            // request is larger.
            Stream str = new MemoryStream(512000);

            // Typed to the service's class, so element names and namespaces come from that type's
            // serialization attributes.
            XmlSerializer serializador = new XmlSerializer(typeof(nfse_talnedex_rtc.ConsultarLoteRpsEnvio));

            serializador.Serialize(str, dest);

            // Serialize leaves the position at the end of the stream. Without rewinding, Read
            // would copy nothing and the byte array would stay zero-filled.
            str.Seek(0, SeekOrigin.Begin);

            // The whole stream length is read in one call; the cast limits this to lengths that
            // fit in an int.
            byte[] data = new byte[(int)str.Length];

            str.Read(data, 0, (int)str.Length);

            // This single string is logged, validated and sent, so the logged text is exactly the
            // payload.
            string xml = Encoding.UTF8.GetString(data);

            Log.WriteLine("ENVIO convertido\r\n" + xml);

            // The validator works on an XmlDocument, so the text is loaded once for the check that
            // follows.
            XmlDocument xmlEnvio = Funcoes.FunGenericas.CriaXmlDocument(xml);

            // Validation runs before the service is contacted, against the local schema file and
            // NAMESPACE.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_talnedex_rtc.xsd", xmlEnvio);

            var service = new NfseWSService();

            // The caller decides between the production and homologation address; the proxy simply
            // posts to whatever url holds.
            service.Url = url;

            var input = new input();

            // Header and body travel as two separate strings; the body is the serialized request,
            // not an XML node.
            input.nfseCabecMsg = CABECALHO;

            input.nfseDadosMsg = xml;

            // The client certificate is attached only for https addresses; a plain http url is
            // called without it.
            if (url.StartsWith("https"))
            {
                service.ClientCertificates.Add(certificado);
            }

            if (UsaProtocoloTLS.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                // These ServicePointManager properties are static, so they apply to every later
                // request in the process and stay set after this method returns. Assigning Tls12
                // replaces the whole protocol set instead of adding to it.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
            }

            // Exceptions from the call itself, such as transport or SOAP faults, are raised
            // outside the try below and reach the caller.
            var resp = service.ConsultarLoteRps(input);

            // The service returns its answer as a string, which is parsed again below.
            string retorno = resp.outputXML;

            // The raw reply is logged before any parsing, so it is available even when parsing
            // fails.
            Log.WriteLine("RESPOSTA\r\n" + retorno);
            try
            {
                XmlDocument xml_orig = new XmlDocument();

                // A reply that is not well-formed XML throws here, and the catch turns it into the
                // E99 reply.
                xml_orig.LoadXml(retorno);

                // The "*" namespace matches these local names in any namespace, and the search
                // covers the whole document, so nested elements with the same name are included in
                // document order.
                XmlNodeList pList = xml_orig.GetElementsByTagName("CompNfse", "*");
                XmlNodeList Codigo = xml_orig.GetElementsByTagName("Codigo", "*");
                XmlNodeList Mensagem = xml_orig.GetElementsByTagName("Mensagem", "*");
                XmlNodeList Situacao = xml_orig.GetElementsByTagName("Situacao", "*");

                // At least one CompNfse means success; without any, the reply is treated as an
                // error list.
                if (pList.Count > 0)
                {
                    // Situacao[0] is required on both branches. A reply without it throws an index
                    // error and ends in the E99 reply.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>" + Situacao[0].InnerText + "</Situacao><ListaNfse>";

                    // Every CompNfse of the lot goes into the reply, each read from its own lists.
                    foreach (XmlElement nfse in pList)
                    {
                        // These lists are scoped to the current CompNfse, so notes in the same lot
                        // do not mix values.
                        XmlNodeList Ns = nfse.GetElementsByTagName("Numero", "*");
                        XmlNodeList Serie = nfse.GetElementsByTagName("Serie", "*");
                        XmlNodeList xTipo = nfse.GetElementsByTagName("Tipo", "*");
                        XmlNodeList DataEmissao = nfse.GetElementsByTagName("DataEmissao", "*");
                        XmlNodeList CodigoVerificacao = nfse.GetElementsByTagName("CodigoVerificacao", "*");
                        // Unlike the lookups above, this call passes no namespace, so it matches
                        // only the qualified name Competencia. A prefixed element such as
                        // ns:Competencia would not match, and Comp[0] would then throw.
                        XmlNodeList Comp = nfse.GetElementsByTagName("Competencia");

                        // The value must be exactly yyyy-MM-dd: 2025-01-15 becomes
                        // 2025-01-15T00:00:00, while a value that carries a time part throws and
                        // ends in the E99 reply.
                        String Competencia = FormatDateTime(Comp[0].InnerText, "yyyy-MM-dd");

                        // The RPS number is read by position among every "Numero" element in the
                        // CompNfse, whatever its parent: the third one if there are more than two,
                        // otherwise the second. The same flat lists supply the first Serie, Tipo,
                        // DataEmissao and CodigoVerificacao. If the CompNfse puts these elements in a
                        // different order, the wrong values are copied.
                        resposta += "<CompNfse>" +
                            "<Nfse><InfNfse><Numero>" + Ns[0].InnerText + "</Numero><CodigoVerificacao>" + CodigoVerificacao[0].InnerText + "</CodigoVerificacao><DataEmissao>" + DataEmissao[0].InnerText + "</DataEmissao>" +
                            "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + (Ns.Count > 2 ? Ns[2].InnerText : Ns[1].InnerText) + "</Numero><Serie>" + Serie[0].InnerText + "</Serie><Tipo>" + xTipo[0].InnerText +
                            "</Tipo></IdentificacaoRps><DataEmissao>" + DataEmissao[0].InnerText + "</DataEmissao><Status>1</Status></Rps><Competencia>" + Competencia + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";
                    }

                    resposta += "</ListaNfse></ConsultarLoteRpsResposta>";
                }
                else
                {
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>" + Situacao[0].InnerText + "</Situacao><ListaMensagemRetorno>";

                    // Codigo and Mensagem are paired by index. If the reply has more Codigo than
                    // Mensagem elements, the extra index throws and the catch takes over; with no
                    // Codigo elements the list is written empty.
                    for (int i = 0; i < Codigo.Count; i++)
                    {
                        // SecurityElement.Escape turns &, <, >, quotes and apostrophes into
                        // entities, so the message text cannot break the XML being built.
                        resposta += "<MensagemRetorno><Codigo>" + Codigo[i].InnerText + "</Codigo><Mensagem>" + SecurityElement.Escape(Mensagem[i].InnerText) + "</Mensagem></MensagemRetorno>";
                    }

                    resposta += "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
            }
            catch (Exception e)
            {
                // Situacao 1 with code E99 marks a failure inside the plugin; the exception
                // message is placed in Correcao.
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao>" +
                    "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_talnedex_rtc</Mensagem><Correcao>" + e.Message + "</Correcao></MensagemRetorno>" +
                    "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Looks up one issued note by its RPS identification. It uses the same request path as
        /// BeltaroConsultarLoteRps, and the answer holds a single CompNfse or the first error
        /// message from the reply.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_talnedex_rtc BeltaroConsultarNfseRps " + VERSAO);

            // Same per-provider TLS lookup as the lot query, here keyed by the query's provider
            // CPF/CNPJ.
            String UsaProtocoloTLS = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "UsaProtocoloTLS");

            // Carries the provider plus the RPS number, series and type.
            nfse_talnedex_rtc.ConsultarNfseRpsEnvio dest = ConverteConsultarNfseRpsEnvio(envio);

            Stream str = new MemoryStream(512000);

            XmlSerializer serializador = new XmlSerializer(typeof(nfse_talnedex_rtc.ConsultarNfseRpsEnvio));

            serializador.Serialize(str, dest);

            // As in the lot query, rewinding is required before reading the serialized bytes back.
            str.Seek(0, SeekOrigin.Begin);

            byte[] data = new byte[(int)str.Length];

            str.Read(data, 0, (int)str.Length);

            string xml = Encoding.UTF8.GetString(data);

            Log.WriteLine("ENVIO convertido\r\n" + xml);

            XmlDocument xmlEnvio = Funcoes.FunGenericas.CriaXmlDocument(xml);

            // Validation happens before the service is contacted.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_talnedex_rtc.xsd", xmlEnvio);

            var service = new NfseWSService();

            service.Url = url;

            // The client certificate is attached only for https addresses.
            if (url.StartsWith("https"))
            {
                service.ClientCertificates.Add(certificado);
            }

            if (UsaProtocoloTLS.Equals("sim", StringComparison.OrdinalIgnoreCase))
            {
                // These static settings affect every later request in the process, not just this
                // one.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
            }

            // Here the input is built after the TLS settings; since nothing is sent before the
            // call, the order does not matter.
            var input = new input();
            input.nfseCabecMsg = CABECALHO;
            input.nfseDadosMsg = xml;

            // Transport or SOAP errors from this call are not caught in this method.
            var resp = service.ConsultarNfsePorRps(input);

            string retorno = resp.outputXML;

            Log.WriteLine("RESPOSTA\r\n" + retorno);

            var xdoc = new XmlDocument();
            // LoadXml runs before the try, so a reply that is not well-formed XML throws to the
            // caller instead of becoming an E99 reply.
            xdoc.LoadXml(retorno);
            try
            {
                // NumeroNFSe and Numero are the same list of every Numero element in document
                // order. The first element is taken as the note number and the third as the RPS
                // number.
                XmlNodeList NumeroNFSe = xdoc.GetElementsByTagName("Numero", "*");                          // NUMERO NFSE "http://www.abrasf.org.br/nfse.xsd";
                XmlNodeList CodigoVerificacao = xdoc.GetElementsByTagName("CodigoVerificacao", "*");        // CodigoVerificacao "http://www.abrasf.org.br/nfse.xsd";
                XmlNodeList Numero = xdoc.GetElementsByTagName("Numero", "*");                              // Numero RPS "http://www.abrasf.org.br/nfse.xsd";
                XmlNodeList Serie = xdoc.GetElementsByTagName("Serie", "*");                                // Serie "http://www.abrasf.org.br/nfse.xsd";
                XmlNodeList xTipo = xdoc.GetElementsByTagName("Tipo", "*");                                 // Tipo "http://www.abrasf.org.br/nfse.xsd";
                XmlNodeList Competencia = xdoc.GetElementsByTagName("Competencia", "*");                    // Competencia "http://www.abrasf.org.br/nfse.xsd";
                XmlNodeList DataEmissao = xdoc.GetElementsByTagName("DataEmissao", "*");                    // DataEmissaoRps "http://www.abrasf.org.br/nfse.xsd";
                XmlNodeList Codigo = xdoc.GetElementsByTagName("Codigo", "*");                              // Erro Codigo "http://www.abrasf.org.br/nfse.xsd";
                XmlNodeList Mensagem = xdoc.GetElementsByTagName("Mensagem", "*");                          // Erro Mensagem "http://www.abrasf.org.br/nfse.xsd";
                XmlNodeList Correcao = xdoc.GetElementsByTagName("Correcao", "*");                          // Erro Correcao "http://www.abrasf.org.br/nfse.xsd";

                // Any Numero element anywhere in the reply counts as success.
                if (NumeroNFSe != null && NumeroNFSe.Count > 0)
                {
                    // Throws, and so yields E99, when Competencia is absent or not exactly
                    // yyyy-MM-dd.
                    String Com = FormatDateTime(Competencia[0].InnerText, "yyyy-MM-dd");

                    // Numero[2] needs at least three Numero elements in the reply; with fewer, the
                    // index throws and the catch answers E99. Status is always written as 1,
                    // whatever the reply says.
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse><Numero>" + NumeroNFSe[0].InnerText + "</Numero>" +
                    "<CodigoVerificacao>" + CodigoVerificacao[0].InnerText + "</CodigoVerificacao><DataEmissao>" + DataEmissao[0].InnerText + "</DataEmissao>" +
                    "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps>" +
                    "<Numero>" + Numero[2].InnerText + "</Numero>" +
                    "<Serie>" + Serie[0].InnerText + "</Serie>" +
                    "<Tipo>" + xTipo[0].InnerText + "</Tipo>" +
                    "</IdentificacaoRps>" +
                    "<DataEmissao>" + DataEmissao[0].InnerText + "</DataEmissao>" +
                    "<Status>1</Status>" +
                    "</Rps>" +
                    "<Competencia>" + Com + "</Competencia>" +
                    "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
                }
                else
                {
                    // Only the first Codigo, Mensagem and Correcao are reported. A reply without a
                    // Correcao element throws on Correcao[0] and ends in the E99 reply instead.
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno>" +
                               "<Codigo>" + Codigo[0].InnerText + "</Codigo>" +
                        "<Mensagem>" + SecurityElement.Escape(Mensagem[0].InnerText) + "</Mensagem>" +
                        "<Correcao>" + SecurityElement.Escape(Correcao[0].InnerText) + "</Correcao>" +
                        "</MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                }
            }

            catch (Exception e)
            {
                // Here the exception message goes into Mensagem and a fixed hint into Correcao,
                // the reverse of the E99 layout in the lot query.
                resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                       "<ListaMensagemRetorno>" +
                       "<MensagemRetorno>" +
                       "<Codigo>E99</Codigo>" +
                       "<Mensagem>" + e.Message + "</Mensagem>" +
                       "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>" +
                       "</MensagemRetorno>" +
                       "</ListaMensagemRetorno>" +
                       "</ConsultarNfseRpsResposta>";
            }
        }
        /// <summary>
        /// Range queries by note number are not sent to the service.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_talnedex_rtc BeltaroConsultarNfse " + VERSAO);

            String UsaProtocoloTLS = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "UsaProtocoloTLS");

            // resposta is whatever Rotinas.OperacaoNaoImplementada builds for the
            // ConsultarNfseFaixa operation name.
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarNfseFaixa");

            Log.WriteLine("Resposta \n " + resposta);
           
        }

        /// <summary>
        /// Builds the service's lot-submission object from the generic lot, one
        /// tcDeclaracaoPrestacaoServico per RPS. ListaRps is read at every index i. ComplementoRps
        /// is read at i when the complement option is sim, and ComplementoServicos when
        /// ExigibilidadeISS is 4 with an identified tomador. These arrays must hold at least
        /// QuantidadeRps entries where they are read.
        /// </summary>
        public nfse_talnedex_rtc.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            // Read once per lot with the lot's CPF/CNPJ and applied to every RPS inside the loop.
            String EnviarInformacoesComplementares = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "EnviarInformacoesComplementares");

            nfse_talnedex_rtc.EnviarLoteRpsEnvio dest = new nfse_talnedex_rtc.EnviarLoteRpsEnvio();

            dest.LoteRps = new tcLoteRps();
            dest.LoteRps.Id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            // Fixed layout version, matching the 2.04 in CABECALHO, whatever the input says.
            dest.LoteRps.versao = "2.04";
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            dest.LoteRps.Prestador = new tcIdentificacaoPessoaEmpresa();
            dest.LoteRps.Prestador.CpfCnpj = new tcCpfCnpj();
            // Only Cnpj maps to Cnpj; every other choice value becomes Cpf. The same mapping
            // recurs for each CpfCnpj in this class.
            dest.LoteRps.Prestador.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
            dest.LoteRps.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.LoteRps.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;
            // The array length comes from the declared count, not from the input list. With
            // QuantidadeRps 3 and a two-entry ListaRps, the loop throws IndexOutOfRangeException
            // at i = 2.
            dest.LoteRps.ListaRps = new tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];

            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();

                var inf = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                var origin = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;

                // Each destination node is created before its fields are assigned; the local
                // aliases below point at these new objects.
                inf.Rps = new tcInfRps();

                var rps = inf.Rps;
                var origRps = origin.Rps;

                inf.Competencia = origin.Competencia;
                inf.Servico = new tcDadosServico();

                var Servico = inf.Servico;
                var origServico = origin.Servico;

                rps.Id = origRps.Id;
                rps.IdentificacaoRps = new tcIdentificacaoRps();
                rps.IdentificacaoRps.Numero = origRps.IdentificacaoRps.Numero;
                rps.IdentificacaoRps.Serie = origRps.IdentificacaoRps.Serie;
                rps.IdentificacaoRps.Tipo = origRps.IdentificacaoRps.Tipo;
                rps.DataEmissao = origRps.DataEmissao;
                rps.Status = origRps.Status;

                // This conversion never sends a substituted RPS.
                rps.RpsSubstituido = null;

                // The Specified flag is copied with the value, so XmlSerializer writes
                // RegimeEspecialTributacao only when the input marked it as present.
                inf.RegimeEspecialTributacaoSpecified = origin.RegimeEspecialTributacaoSpecified;
                inf.RegimeEspecialTributacao = origin.RegimeEspecialTributacao;

                inf.OptanteSimplesNacional = origin.OptanteSimplesNacional;

                inf.IncentivoFiscal = origin.IncentivoFiscal;

                #region "[Novo] IBSCBS"                
                // The whole IBSCBS group is built only when the input has one; otherwise the
                // property stays null and the element is omitted.
                if (origin.IBSCBS != null)
                {
                    inf.IBSCBS = new TCRTCInfoIBSCBS();
                    // finNFSe is always Item0, whatever the input holds.
                    inf.IBSCBS.finNFSe = TSRTCFinNFSe.Item0;

                    if (!string.IsNullOrEmpty(origin.IBSCBS.indFinal))
                    {
                        // Only the exact string 0 maps to Item0; any other non-empty text, such as
                        // 1, maps to Item1. Empty or null falls to the Item0 default below.
                        inf.IBSCBS.indFinal = origin.IBSCBS.indFinal == "0" ? TSRTCIndFinal.Item0 : TSRTCIndFinal.Item1;
                    }
                    else
                    {
                        inf.IBSCBS.indFinal = TSRTCIndFinal.Item0; // Valor default
                    }

                    // cIndOp is copied as is, without any check.
                    inf.IBSCBS.cIndOp = origin.IBSCBS.cIndOp;

                    if (origin.IBSCBS.tpOper != null)
                    {
                        // The enum member name is built by prefixing Item, so tpOper 2 parses to
                        // TSRTCTpOper.Item2. A value with no matching member throws
                        // ArgumentException, which nothing in this method catches.
                        inf.IBSCBS.tpOper = (TSRTCTpOper)Enum.Parse(typeof(TSRTCTpOper), "Item" + origin.IBSCBS.tpOper);
                        inf.IBSCBS.tpOperSpecified = true;
                    }

                    // References to earlier notes are copied only for Item2 and Item3 operations,
                    // and only when the input list exists. For other operation types, any gRefNFSe
                    // in the input is left out.
                    if (inf.IBSCBS.tpOperSpecified &&
                        (inf.IBSCBS.tpOper == TSRTCTpOper.Item2 || inf.IBSCBS.tpOper == TSRTCTpOper.Item3)
                        && origin.IBSCBS.gRefNFSe != null
                        && origin.IBSCBS.gRefNFSe.refNFSe != null)
                    {
                        inf.IBSCBS.gRefNFSe = new TCRTCInfoIBSCBSGRefNFSe();
                        inf.IBSCBS.gRefNFSe.Items = origin.IBSCBS.gRefNFSe.refNFSe.ToArray();
                    }

                    if (origin.IBSCBS.tpEnteGov != null)
                    {
                        // Same Item-prefix parse as tpOper; the Specified flag is set only when a
                        // value was given.
                        inf.IBSCBS.tpEnteGov = (TSRTCTpEnteGov)Enum.Parse(typeof(TSRTCTpEnteGov), "Item" + origin.IBSCBS.tpEnteGov);
                        inf.IBSCBS.tpEnteGovSpecified = true;
                    }

                    if (!string.IsNullOrEmpty(origin.IBSCBS.indDest))
                    {
                        // An empty or null indDest leaves the field at the enum's zero value
                        // instead of throwing.
                        inf.IBSCBS.indDest = (TSRTCIndDest)Enum.Parse(typeof(TSRTCIndDest), "Item" + origin.IBSCBS.indDest);
                    }

                    // The buyer block is sent only when indDest is exactly the string 1; any other
                    // value leaves it out even when dest is filled.
                    if (origin.IBSCBS.dest != null && origin.IBSCBS.indDest == "1")
                    {
                        // The choice is matched by member name between the two enum types. If the
                        // name has no counterpart, TryParse fails without an error and tipoDestino
                        // keeps the zero value.
                        Enum.TryParse(origin.IBSCBS.dest.ItemElementName.ToString(), out ItemChoiceType1 tipoDestino);

                        inf.IBSCBS.dest = new TCRTCInfoDestAdq()
                        {
                            Item = origin.IBSCBS.dest.Item,
                            ItemElementName = tipoDestino,
                            xNome = origin.IBSCBS.dest.xNome,
                            fone = origin.IBSCBS.dest.fone,
                            email = origin.IBSCBS.dest.email
                        };

                        // Street fields are always copied when end exists; the national or foreign
                        // part is chosen below by ItemElementName.
                        if (origin.IBSCBS.dest.end != null)
                        {
                            inf.IBSCBS.dest.end = new TCEndereco()
                            {
                                xLgr = origin.IBSCBS.dest.end.xLgr,
                                nro = origin.IBSCBS.dest.end.nro,
                                xCpl = origin.IBSCBS.dest.end.xCpl,
                                xBairro = origin.IBSCBS.dest.end.xBairro
                            };

                            // Item is cast according to ItemElementName, so a mismatch between the
                            // two throws InvalidCastException. When the choice is neither endExt
                            // nor endNac, end is sent without an Item.
                            if (origin.IBSCBS.dest.end.ItemElementName == tcEndChoice.endExt)
                            {
                                var item = (tcEndExt)origin.IBSCBS.dest.end.Item;

                                var endExt = new TCEnderExt
                                {
                                    cPais = item.cPais,
                                    cEndPost = item.cEndPost,
                                    xCidade = item.xCidade,
                                    xEstProvReg = item.xEstProvReg
                                };

                                inf.IBSCBS.dest.end.Item = endExt;
                            }
                            else if (origin.IBSCBS.dest.end.ItemElementName == tcEndChoice.endNac)
                            {
                                var item = (tcEndNac)origin.IBSCBS.dest.end.Item;

                                var endNac = new TCEnderNac
                                {
                                    cMun = item.cMun,
                                    CEP = item.CEP
                                };

                                inf.IBSCBS.dest.end.Item = endNac;
                            }
                        }
                    }

                    // inscImobFisc is copied whenever imovel exists; Item is then either a cCIB
                    // code or an address.
                    if (origin.IBSCBS.imovel != null)
                    {
                        inf.IBSCBS.imovel = new TCRTCInfoImovel()
                        {
                            inscImobFisc = origin.IBSCBS.imovel.inscImobFisc
                        };

                        // A cCIB code takes precedence. When it is present the address is ignored,
                        // and the address is used only when cCIB is empty.
                        if (!string.IsNullOrEmpty(origin.IBSCBS.imovel.cCIB))
                        {
                            inf.IBSCBS.imovel.Item = origin.IBSCBS.imovel.cCIB;
                        }
                        else if (origin.IBSCBS.imovel.end != null)
                        {
                            var enderObraEvento = new TCEnderObraEvento()
                            {
                                xLgr = origin.IBSCBS.imovel.end.xLgr,
                                nro = origin.IBSCBS.imovel.end.nro,
                                xCpl = origin.IBSCBS.imovel.end.xCpl,
                                xBairro = origin.IBSCBS.imovel.end.xBairro
                            };

                            // Within the address, CEP takes precedence over a foreign address;
                            // with neither, Item stays unset.
                            if (!string.IsNullOrEmpty(origin.IBSCBS.imovel.end.CEP))
                            {
                                enderObraEvento.Item = origin.IBSCBS.imovel.end.CEP;
                            }
                            else if (origin.IBSCBS.imovel.end.endExt != null)
                            {
                                var endExtSimples = new TCEnderExtSimples()
                                {
                                    cEndPost = origin.IBSCBS.imovel.end.endExt.cEndPost,
                                    xCidade = origin.IBSCBS.imovel.end.endExt.xCidade,
                                    xEstProvReg = origin.IBSCBS.imovel.end.endExt.xEstProvReg
                                };

                                enderObraEvento.Item = endExtSimples;
                            }

                            inf.IBSCBS.imovel.Item = enderObraEvento;
                        }
                    }

                    if (origin.IBSCBS.valores != null)
                    {
                        inf.IBSCBS.valores = new TCRTCInfoValoresIBSCBS();

                        // Documents are converted only when both gReeRepRes and its list exist;
                        // otherwise valores is sent without gReeRepRes.
                        if (origin.IBSCBS.valores.gReeRepRes != null && origin.IBSCBS.valores.gReeRepRes.documentos != null)
                        {
                            List<TCRTCListaDoc> docs = new List<TCRTCListaDoc>();

                            foreach (var doc in origin.IBSCBS.valores.gReeRepRes.documentos)
                            {
                                TCRTCListaDoc listaDoc = new TCRTCListaDoc();

                                // A document whose ItemElementName matches none of the three
                                // choices is still added, with listaDoc.Item left null.
                                if (doc.ItemElementName == tcDocumentosChoiceType.chaveDFe)
                                {
                                    var documentoDfe = (tcDFeNacional)doc.Item;

                                    // tipoChaveDFe uses the same Item-prefix parse as tpOper and
                                    // throws on an unknown value.
                                    TCRTCListaDocDFe dfe = new TCRTCListaDocDFe()
                                    {
                                        tipoChaveDFe = (TSRTCTipoChaveDFe)Enum.Parse(typeof(TSRTCTipoChaveDFe), "Item" + documentoDfe.tipoChaveDFe),
                                        xTipoChaveDFe = documentoDfe.xTipoChaveDFe,
                                        chaveDFe = documentoDfe.chaveDFe
                                    };

                                    listaDoc.Item = dfe;
                                }
                                else if (doc.ItemElementName == tcDocumentosChoiceType.nDocFiscal)
                                {
                                    var documentoFiscal = (tcDocFiscalOutro)doc.Item;

                                    TCRTCListaDocFiscalOutro outro = new TCRTCListaDocFiscalOutro()
                                    {
                                        cMunDocFiscal = documentoFiscal.cMunDocFiscal,
                                        nDocFiscal = documentoFiscal.nDocFiscal,
                                        xDocFiscal = documentoFiscal.xDocFiscal
                                    };

                                    listaDoc.Item = outro;
                                }
                                else if (doc.ItemElementName == tcDocumentosChoiceType.nDoc)
                                {
                                    var documento = (tcDocOutro)doc.Item;

                                    TCRTCListaDocOutro outro = new TCRTCListaDocOutro()
                                    {
                                        nDoc = documento.nDoc,
                                        xDoc = documento.xDoc
                                    };

                                    listaDoc.Item = outro;
                                }

                                if (doc.fornec != null)
                                {
                                    // Matched by name as for the buyer; an unmatched name leaves
                                    // the zero value without an error.
                                    Enum.TryParse(doc.fornec.ItemElementName.ToString(), out ItemChoiceType2 tipoFornecedor);

                                    listaDoc.fornec = new TCRTCListaDocFornec()
                                    {
                                        Item = doc.fornec.Item,
                                        ItemElementName = tipoFornecedor,
                                        xNome = doc.fornec.xNome
                                    };
                                }

                                listaDoc.dtEmiDoc = doc.dtEmiDoc;
                                listaDoc.dtCompDoc = doc.dtCompDoc;

                                // tpReeRepRes goes through ToString and TryParse by name; a name
                                // missing from TSRTCTpReeRepRes gives the zero value without an
                                // error.
                                Enum.TryParse(doc.tpReeRepRes.ToString(), out TSRTCTpReeRepRes reeRe);

                                listaDoc.tpReeRepRes = reeRe;
                                listaDoc.xTpReeRepRes = doc.xTpReeRepRes;
                                // The amount is written in the invariant culture, with a dot, as
                                // the XML decimal field needs; the gDif percentages below have any
                                // comma turned into a dot.
                                listaDoc.vlrReeRepRes = doc.vlrReeRepRes.ToString(System.Globalization.CultureInfo.InvariantCulture);

                                docs.Add(listaDoc);
                            }

                            // Document order is kept as in the input.
                            inf.IBSCBS.valores.gReeRepRes = docs.ToArray();
                        }

                        // trib is built only when gIBSCBS is present; a trib without gIBSCBS is
                        // left out entirely.
                        if (origin.IBSCBS.valores.trib != null && origin.IBSCBS.valores.trib.gIBSCBS != null)
                        {
                            inf.IBSCBS.valores.trib = new TCRTCInfoTributosIBSCBS();

                            var gIBSCBS = origin.IBSCBS.valores.trib.gIBSCBS;

                            inf.IBSCBS.valores.trib.gIBSCBS = new TCRTCInfoTributosSitClas()
                            {
                                CST = gIBSCBS.CST,
                                cClassTrib = gIBSCBS.cClassTrib,
                                cCredPres = gIBSCBS.cCredPres
                            };

                            // The regular-taxation subgroup is optional and copied only when
                            // present.
                            if (gIBSCBS.gTribRegular != null)
                            {
                                inf.IBSCBS.valores.trib.gIBSCBS.gTribRegular = new TCRTCInfoTributosTribRegular()
                                {
                                    CSTReg = gIBSCBS.gTribRegular.CSTReg,
                                    cClassTribReg = gIBSCBS.gTribRegular.cClassTribReg
                                };
                            }

                            if (gIBSCBS.gDif != null)
                            {
                                // ToString without a format writes no group separators, so the
                                // only possible comma is the decimal one. Under a comma culture,
                                // 12,5 is sent as 12.5.
                                inf.IBSCBS.valores.trib.gIBSCBS.gDif = new TCRTCInfoTributosDif()
                                {
                                    pDifUF = gIBSCBS.gDif.pDifUF.ToString().Replace(",", "."),
                                    pDifMun = gIBSCBS.gDif.pDifMun.ToString().Replace(",", "."),
                                    pDifCBS = gIBSCBS.gDif.pDifCBS.ToString().Replace(",", ".")
                                };
                            }
                        }
                    }
                }
                #endregion "[Novo] IBSCBS"

                // Each amount is copied together with its Specified flag, so optional amounts stay
                // omitted when the input left them out.
                Servico.Valores = new tcValoresDeclaracaoServico();

                var Valores = Servico.Valores;
                var origValores = origServico.Valores;

                Valores.ValorServicos = origValores.ValorServicos;
                Valores.ValorDeducoes = origValores.ValorDeducoes;
                Valores.ValorDeducoesSpecified = origValores.ValorDeducoesSpecified;
                Valores.ValorPis = origValores.ValorPis;
                Valores.ValorPisSpecified = origValores.ValorPisSpecified;
                Valores.ValorCofins = origValores.ValorCofins;
                Valores.ValorCofinsSpecified = origValores.ValorCofinsSpecified;
                Valores.ValorInss = origValores.ValorInss;
                Valores.ValorInssSpecified = origValores.ValorInssSpecified;
                Valores.ValorIr = origValores.ValorIr;
                Valores.ValorIrSpecified = origValores.ValorIrSpecified;
                Valores.ValorCsll = origValores.ValorCsll;
                Valores.ValorCsllSpecified = origValores.ValorCsllSpecified;
                Valores.OutrasRetencoes = origValores.OutrasRetencoes;
                Valores.OutrasRetencoesSpecified = origValores.OutrasRetencoesSpecified;
                Valores.ValorIss = origValores.ValorIss;
                Valores.ValorIssSpecified = origValores.ValorIssSpecified;
                Valores.Aliquota = origValores.Aliquota;
                Valores.AliquotaSpecified = origValores.AliquotaSpecified;
                Valores.DescontoIncondicionado = origValores.DescontoIncondicionado;
                Valores.DescontoIncondicionadoSpecified = origValores.DescontoIncondicionadoSpecified;
                Valores.DescontoCondicionado = origValores.DescontoCondicionado;
                Valores.DescontoCondicionadoSpecified = origValores.DescontoCondicionadoSpecified;
                Servico.IssRetido = origServico.IssRetido;
                Servico.ResponsavelRetencao = origServico.ResponsavelRetencao;
                Servico.ItemListaServico = origServico.ItemListaServico;
                Servico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
                Servico.CodigoCnae = origServico.CodigoCnae;
                Servico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
                Servico.Discriminacao = origServico.Discriminacao;
                Servico.CodigoMunicipio = origServico.CodigoMunicipio;
                // May be replaced further down from ComplementoServicos when ExigibilidadeISS is
                // 4.
                Servico.CodigoPais = origServico.CodigoPais;
                // Dots are removed and the code is padded to 9 digits with leading zeros, so
                // "1.0101.01" becomes "001010101".
                // A null CodigoNbs throws here.
                Servico.CodigoNbs = origServico.CodigoNbs.Replace(".", "").PadLeft(9, '0');
                                
                // ComplementoRps[i] is indexed only when the option is sim, so the complement
                // array matters only in that case.
                if (EnviarInformacoesComplementares.Equals("sim", StringComparison.OrdinalIgnoreCase))
                {
                    dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.InformacoesComplementares = orig.ComplementoRps[i].Observacao;
                }

                Servico.ExigibilidadeISS = origServico.ExigibilidadeISS;

                Servico.MunicipioIncidenciaSpecified = false;
                // MunicipioIncidencia is sent only for ExigibilidadeISS 1, 6 or 7, and then takes
                // the service's CodigoMunicipio. For other values the flag stays false and nothing
                // is written.
                if (origServico.ExigibilidadeISS == 1 || origServico.ExigibilidadeISS == 6 || origServico.ExigibilidadeISS == 7)
                {
                    Servico.MunicipioIncidenciaSpecified = true;
                    Servico.MunicipioIncidencia = origServico.CodigoMunicipio;
                }

                // The provider is taken from each RPS itself, not from the lot header.
                inf.Prestador = new tcIdentificacaoPessoaEmpresa();
                inf.Prestador.CpfCnpj = new tcCpfCnpj();
                inf.Prestador.CpfCnpj.ItemElementName = origin.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
                inf.Prestador.CpfCnpj.Item = origin.Prestador.CpfCnpj.Item;
                inf.Prestador.InscricaoMunicipal = origin.Prestador.InscricaoMunicipal;

                // Tomador do serviço pode não ser preenchido.
                inf.TomadorServico = new tcDadosTomador();
                var TomadorServico = inf.TomadorServico;
                var origTomadorServico = origin.Tomador;

                // TomadorServico has already been created, so even without tomador data an empty
                // tomador element is serialized. Everything below needs both Tomador and
                // IdentificacaoTomador.
                if (origin.Tomador != null && origTomadorServico.IdentificacaoTomador != null)
                {
                    TomadorServico.IdentificacaoTomador = new tcIdentificacaoPessoaEmpresa();

                    // Without a CpfCnpj, the tomador is identified only by municipal registration
                    // and company name.
                    if (origTomadorServico.IdentificacaoTomador.CpfCnpj != null)
                    {
                        TomadorServico.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
                        TomadorServico.IdentificacaoTomador.CpfCnpj.ItemElementName = origTomadorServico.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
                        TomadorServico.IdentificacaoTomador.CpfCnpj.Item = origTomadorServico.IdentificacaoTomador.CpfCnpj.Item;
                    }

                    TomadorServico.IdentificacaoTomador.InscricaoMunicipal = origTomadorServico.IdentificacaoTomador.InscricaoMunicipal;
                    TomadorServico.RazaoSocial = origTomadorServico.RazaoSocial;

                    // CodigoPais is overridden from ComplementoServicos[i] only for
                    // ExigibilidadeISS 4, and only when a tomador is identified. Otherwise the
                    // value copied earlier stays.
                    if (origServico.ExigibilidadeISS == 4)
                    {
                        Servico.CodigoPais = orig.ComplementoServicos[i].Servico.CodigoPais;
                    }

                    if (origTomadorServico.Endereco != null)
                    {
                        var endereco = new tcEndereco();

                        endereco.Endereco = origTomadorServico.Endereco.Endereco;
                        endereco.Cep = origTomadorServico.Endereco.Cep;
                        endereco.Bairro = origTomadorServico.Endereco.Bairro;
                        endereco.Numero = origTomadorServico.Endereco.Numero;
                        endereco.Complemento = origTomadorServico.Endereco.Complemento;
                        endereco.CodigoMunicipio = origTomadorServico.Endereco.CodigoMunicipio;
                        // State text goes through RetornaUf; an unknown value becomes AC, and a
                        // null Uf throws there.
                        endereco.Uf = RetornaUf(origTomadorServico.Endereco.Uf);

                        TomadorServico.Item = endereco;
                    }

                    if (origTomadorServico.Contato != null)
                    {
                        TomadorServico.Contato = new tcContato();
                        // Both slots are always allocated. A position whose telefone or e-mail is
                        // empty keeps null in both arrays, so null entries can sit in either
                        // position.
                        TomadorServico.Contato.Items = new string[2];
                        TomadorServico.Contato.ItemsElementName = new ItemsChoiceType[2];

                        if (!string.IsNullOrEmpty(origTomadorServico.Contato.Telefone))
                        {
                            TomadorServico.Contato.Items[0] = origTomadorServico.Contato.Telefone;
                            TomadorServico.Contato.ItemsElementName[0] = ItemsChoiceType.Telefone;
                        }

                        if (!string.IsNullOrEmpty(origTomadorServico.Contato.Email))
                        {
                            TomadorServico.Contato.Items[1] = origTomadorServico.Contato.Email;
                            TomadorServico.Contato.ItemsElementName[1] = ItemsChoiceType.Email;
                        }
                    }
                }

                // This conversion never sends an intermediary.
                inf.Intermediario = null;
            }

            // The caller receives the filled object; nothing here serializes or validates it.
            return dest;
        }

        /// <summary>
        /// Copies the provider identification and the protocol, which are all the lot query needs.
        /// </summary>
        public nfse_talnedex_rtc.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio orig)
        {
            nfse_talnedex_rtc.ConsultarLoteRpsEnvio dest = new nfse_talnedex_rtc.ConsultarLoteRpsEnvio();

            dest.Prestador = new tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;

            return dest;
        }

        /// <summary>
        /// Copies the provider and the RPS number, series and type used to find the note.
        /// </summary>
        public nfse_talnedex_rtc.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(BeltaroConsultarNfseRpsEnvio orig)
        {
            nfse_talnedex_rtc.ConsultarNfseRpsEnvio dest = new nfse_talnedex_rtc.ConsultarNfseRpsEnvio();

            dest.Prestador = new tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;

            dest.IdentificacaoRps = new tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;

            return dest;
        }

        /// <summary>
        /// Maps the provider, the number range and the page of a range query.
        /// </summary>
        public nfse_talnedex_rtc.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(BeltaroConsultarNfseEnvio orig)
        {
            nfse_talnedex_rtc.ConsultarNfseFaixaEnvio dest = new nfse_talnedex_rtc.ConsultarNfseFaixaEnvio();

            dest.Prestador = new tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;

            dest.Faixa = new ConsultarNfseFaixaEnvioFaixa();
            dest.Faixa.NumeroNfseInicial = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
            dest.Faixa.NumeroNfseFinal = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal;
            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;

            return dest;
        }

        public nfse_talnedex_rtc.CancelarNfseEnvio ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig)
        {

            // The number is normalized first with FormataNumero, so a long note number is
            // shortened before it is placed in the cancellation request.
            string numero = FormataNumero(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);

            nfse_talnedex_rtc.CancelarNfseEnvio dest = new nfse_talnedex_rtc.CancelarNfseEnvio();

            dest.Pedido = new tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numero;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            // The cancellation code is passed through without any check.
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;

            return dest;
        }

        /// <summary>
        /// Upper-cases the text before matching member names, so sp parses as SP. Enum.TryParse
        /// also accepts numeric text, so 99 returns a tsUf holding 99 even when no member has that
        /// value. Any other text falls back to AC with a log line, and a null uf throws
        /// NullReferenceException.
        /// </summary>
        public tsUf RetornaUf(string uf)
        {
            if (Enum.TryParse(uf.ToUpper(), out tsUf ufRetorno))
                return ufRetorno;

            Log.WriteLine($"[RetornaUf]Retornado valor default {tsUf.AC}");
            return tsUf.AC; // Valor default
        }
        /// <summary>
        /// Parses originalString strictly in inputFormat with the invariant culture, then writes it
        /// as a date-time with a literal T; 2025-03-01 read as yyyy-MM-dd becomes
        /// 2025-03-01T00:00:00. Text that does not match the format throws FormatException, and
        /// null throws ArgumentNullException.
        /// </summary>
        public static string FormatDateTime(string originalString, string inputFormat)
        {
            DateTime parsedDate = DateTime.ParseExact(originalString, inputFormat, System.Globalization.CultureInfo.InvariantCulture);
            string formattedDateTime = parsedDate.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            return formattedDateTime;
        }
        /// <summary>
        /// Numbers of up to 9 characters pass unchanged. Longer ones lose their first four
        /// characters and then their leading zeros: 202500000123 has 12 characters, Substring(4)
        /// leaves 00000123, and TrimStart gives 123. When only zeros follow the first four
        /// characters, the result is an empty string; null throws.
        /// </summary>
        public static string FormataNumero(string numero)
        {

            if (numero.Length <= 9)
                return numero;

            var dado = numero.Substring(4);
            var dadoSemZeros = dado.TrimStart('0');

            return dadoSemZeros;
        }
    }
}
