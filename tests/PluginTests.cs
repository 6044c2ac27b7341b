using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Schema;
using exemplo;
using nfsecomum;
using nfsetipos;
using nfse_talnedex_rtc;
using plugins;
using Xunit;

public class PluginTests
{
    /// <summary>
    /// One instance serves every test; the conversion tests cast it to plugin_talnedex_rtc to reach
    /// methods the interface lacks.
    /// </summary>
    private static readonly IPluginSolucao plugin = new plugin_talnedex_rtc();
    private static readonly string url = Servico(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lotes.xml"));

    /// <summary>
    /// Binding a TcpListener to port 0 makes the OS pick a free port, which is read and released so
    /// HttpListener can claim it. Each call starts another listener over its own data file that
    /// runs until the process ends.
    /// </summary>
    private static string Servico(string dados)
    {
        TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
        livre.Start();
        // HttpListener only accepts prefixes ending in a slash; the returned URL adds a path under
        // this prefix, which the listener still serves.
        string prefixo = "http://127.0.0.1:" + ((IPEndPoint)livre.LocalEndpoint).Port + "/";
        livre.Stop();
        ws_nfse.Servidor.Inicia(prefixo, dados);
        return prefixo + "nfse";
    }

    /// <summary>
    /// Only the protocol and the provider CNPJ vary; everything else comes from the sample file.
    /// The default CNPJ is the provider the lots in lotes.xml are stored under, so other values
    /// make the lookup fail.
    /// </summary>
    private static string ConsultaLote(string protocolo, string cnpj = "11222333000181", string endereco = null)
    {
        BeltaroConsultarLoteRpsEnvio envio = Program.Le<BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps.xml");
        envio.ConsultarLoteRpsEnvio.Protocolo = protocolo;
        envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = cnpj;
        string resposta = null;
        // The answer arrives through the ref argument. endereco lets a test point at a second
        // service or at an address where nothing listens.
        plugin.BeltaroConsultarLoteRps(envio, endereco ?? url, null, ref resposta);
        return resposta;
    }

    private static string ConsultaRps(string numero, string cnpj = "11222333000181", string endereco = null)
    {
        BeltaroConsultarNfseRpsEnvio envio = Program.Le<BeltaroConsultarNfseRpsEnvio>("ConsultarNfseRps.xml");
        envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = numero;
        envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item = cnpj;
        string resposta = null;
        plugin.BeltaroConsultarNfseRps(envio, endereco ?? url, null, ref resposta);
        return resposta;
    }

    /// <summary>
    /// The optional edit runs on the input envelope before conversion, which makes no network call,
    /// so each test changes just the field it checks.
    /// </summary>
    private static EnviarLoteRpsEnvio ConverteLote(Action<BeltaroEnviarLoteRpsEnvio> muda = null)
    {
        BeltaroEnviarLoteRpsEnvio envio = Program.Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml");
        muda?.Invoke(envio);
        return ((plugin_talnedex_rtc)plugin).ConverteEnviarLoteRpsEnvio(envio);
    }

    [Fact]
    public void Versao_e_RetornaURLs()
    {
        string versao = null, producao = null, homologacao = null;
        plugin.Versao(ref versao);
        plugin.RetornaURLs(ref producao, ref homologacao);
        Assert.Equal("1", versao);
        Assert.EndsWith("/Services/Nfse204.asmx", producao);
        Assert.EndsWith("/Homologacao/Services/Nfse204.asmx", homologacao);
    }

    [Fact]
    public void ConsultarLoteRps_devolve_as_NFSe_do_lote()
    {
        string resposta = ConsultaLote("202500000001");
        Assert.StartsWith("<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse><CompNfse><Nfse><InfNfse><Numero>101</Numero><CodigoVerificacao>A1B2C3D4</CodigoVerificacao>", resposta);
        Assert.Contains("<IdentificacaoRps><Numero>1</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>", resposta);
        Assert.Contains("<Competencia>2025-01-15T00:00:00</Competencia>", resposta);
        Assert.Contains("</CompNfse><CompNfse><Nfse><InfNfse><Numero>102</Numero><CodigoVerificacao>E5F6G7H8</CodigoVerificacao>", resposta);
        Assert.Contains("<IdentificacaoRps><Numero>2</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>", resposta);
        Assert.EndsWith("<Competencia>2025-01-14T00:00:00</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>", resposta);
    }

    [Fact]
    public void ConsultarNfseRps_devolve_a_NFSe_do_RPS()
    {
        // RPS number 2 resolves to NFS-e 102, the second entry of the same lot.
        string resposta = ConsultaRps("2");
        Assert.StartsWith("<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse><Numero>102</Numero><CodigoVerificacao>E5F6G7H8</CodigoVerificacao>", resposta);
        Assert.Contains("<IdentificacaoRps><Numero>2</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>", resposta);
        Assert.Contains("<Competencia>2025-01-14T00:00:00</Competencia>", resposta);
    }

    [Fact]
    public void ConsultarNfse_responde_nao_implementada_sem_chamar_o_servico()
    {
        string resposta = null;
        // Loopback port 1 has no service in these tests, so a passing result shows the plugin
        // answers E999 itself. Note that the answer element is named ConsultarNfseFaixaResposta.
        plugin.BeltaroConsultarNfse(Program.Le<BeltaroConsultarNfseEnvio>("ConsultarNfse.xml"), "http://127.0.0.1:1/", null, ref resposta);
        Assert.StartsWith("<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E999</Codigo>", resposta);
        Assert.Contains("ConsultarNfseFaixa não implementada", resposta);
    }

    [Fact]
    public void ConverteEnviarLoteRpsEnvio_gera_o_lote_da_prefeitura()
    {
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(Program.Escreve(ConverteLote()));
        XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
        ns.AddNamespace("n", "http://www.abrasf.org.br/nfse.xsd");
        Assert.Equal("2.04", xml.SelectSingleNode("/n:EnviarLoteRpsEnvio/n:LoteRps/@versao", ns).Value);
        // Two RPS in the sample yield two declarations, and the joined lists below keep their
        // document order.
        Assert.Equal(2, xml.SelectNodes("//n:ListaRps/n:Rps/n:InfDeclaracaoPrestacaoServico", ns).Count);
        Assert.Equal("1|2", Junta(xml.SelectNodes("//n:Rps/n:IdentificacaoRps/n:Numero", ns)));
        Assert.Equal("115021000|115021000", Junta(xml.SelectNodes("//n:Servico/n:CodigoNbs", ns)));
        Assert.Equal("SP", xml.SelectSingleNode("//n:TomadorServico/n:Endereco/n:Uf", ns).InnerText);
        // The contact values come out in element order, one telephone followed by two e-mail
        // addresses.
        Assert.Equal("14999990000|maria@example.com|contato@example.com", Junta(xml.SelectNodes("//n:Contato/*", ns)));
        Assert.Equal("Pedido 1001|Pedido 1002", Junta(xml.SelectNodes("//n:InformacoesComplementares", ns)));
        Assert.Equal("2025-01-15", xml.SelectSingleNode("//n:Competencia", ns).InnerText);

        // pt-BR uses a comma as the decimal separator, so converting under it and still getting
        // 150.50 shows amounts are formatted with a dot regardless of culture; the finally block
        // restores the culture for later tests on the thread.
        CultureInfo cultura = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        try
        {
            Assert.Equal("150.50", IBSCBS(ConverteLote(), 0).valores.gReeRepRes[0].vlrReeRepRes);
        }
        finally
        {
            CultureInfo.CurrentCulture = cultura;
        }
    }

    [Fact]
    public void ConverteCancelarNfseEnvio_encurta_o_numero_da_NFSe()
    {
        CancelarNfseEnvio pedido = ((plugin_talnedex_rtc)plugin).ConverteCancelarNfseEnvio(Program.Le<BeltaroCancelarNfseEnvio>("CancelarNfse.xml"));
        // FormataNumero, tested below, shortens 202500000101 to 101; both Numero and the Id suffix
        // carry that short form here. Compacto removes the namespace so the literal can omit it.
        Assert.Contains("<InfPedidoCancelamento Id=\"CANC101\"><IdentificacaoNfse><Numero>101</Numero><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>3534708</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento>", Compacto(pedido));
    }

    [Fact]
    public void ConverteConsultarNfseEnvio_leva_prestador_faixa_e_pagina()
    {
        ConsultarNfseFaixaEnvio pedido = ((plugin_talnedex_rtc)plugin).ConverteConsultarNfseEnvio(Program.Le<BeltaroConsultarNfseEnvio>("ConsultarNfse.xml"));
        // The ConsultarNfse request becomes a range query, with the first and last number taken as
        // 101 and 102 and page 1.
        Assert.Contains("<Prestador><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal></Prestador><Faixa><NumeroNfseInicial>101</NumeroNfseInicial><NumeroNfseFinal>102</NumeroNfseFinal></Faixa><Pagina>1</Pagina>", Compacto(pedido));
    }

    [Fact]
    public void Consultas_com_erro_devolvem_as_mensagens_do_servico_ou_E99()
    {
        // Protocol 202500000002 is stored with status 3 and two messages without Correcao; the
        // exact comparison shows they pass through unchanged.
        Assert.Equal("<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno>" +
            "<MensagemRetorno><Codigo>E10</Codigo><Mensagem>RPS já informado.</Mensagem></MensagemRetorno>" +
            "<MensagemRetorno><Codigo>E160</Codigo><Mensagem>Código de tributação municipal inválido.</Mensagem></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>", ConsultaLote("202500000002"));
        Assert.Contains("<Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E86</Codigo>", ConsultaLote("202500000001", "99888777000166"));
        Assert.Equal("<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E4</Codigo>" +
            "<Mensagem>Esse RPS não foi enviado para a nossa base de dados.</Mensagem><Correcao>Confira a identificação do RPS e do prestador.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>", ConsultaRps("7"));

        string dados = Path.GetTempFileName();
        // This lot's Competencia is day/month/year text instead of the dateTime form, so reading
        // the answer fails inside the plugin, which reports E99 instead of throwing.
        File.WriteAllText(dados, "<Lotes xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Lote Protocolo=\"9\" Prestador=\"11222333000181\" Situacao=\"4\"><ListaNfse><CompNfse><Nfse><InfNfse>" +
            "<Numero>9</Numero><CodigoVerificacao>X</CodigoVerificacao><DataEmissao>2025-01-15T10:30:00</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico>" +
            "<Rps><IdentificacaoRps><Numero>9</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps></Rps><Competencia>15/01/2025</Competencia>" +
            "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></Lote></Lotes>");
        string servico = Servico(dados);
        Assert.Contains("<Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_talnedex_rtc</Mensagem><Correcao>", ConsultaLote("9", endereco: servico));
        Assert.Contains("<Codigo>E99</Codigo><Mensagem>", ConsultaRps("9", endereco: servico));
    }

    [Fact]
    public void Pedido_fora_do_XSD_e_recusado_antes_de_chamar_o_servico()
    {
        // An empty protocol, and a CNPJ with 13 digits instead of 14, fail schema validation
        // before any connection is attempted; otherwise the dead address would raise a different
        // exception.
        Assert.Throws<XmlSchemaValidationException>(() => ConsultaLote("", endereco: "http://127.0.0.1:1/"));
        Assert.Throws<XmlSchemaValidationException>(() => ConsultaRps("2", "1122233300018", "http://127.0.0.1:1/"));
    }

    [Fact]
    public void Configurador_liga_TLS_e_informacoes_complementares_por_prestador()
    {
        // Known values are set first so the changes made by each consultation can be told apart.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.ServerCertificateValidationCallback = null;
        // Provider 99888777000166 leaves all three settings as they were; the order matters
        // because the default provider's call changes them for the rest of the process.
        ConsultaLote("202500000001", "99888777000166");
        Assert.Equal(SecurityProtocolType.Tls, ServicePointManager.SecurityProtocol);
        Assert.True(ServicePointManager.Expect100Continue);
        Assert.Null(ServicePointManager.ServerCertificateValidationCallback);

        ConsultaLote("202500000001");
        // The default provider switches to TLS 1.2, disables Expect100Continue and installs a
        // certificate validation callback.
        Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);
        Assert.False(ServicePointManager.Expect100Continue);
        Assert.NotNull(ServicePointManager.ServerCertificateValidationCallback);

        EnviarLoteRpsEnvio lote = ConverteLote(envio => envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item = "99888777000166");
        // For this provider the complementary information is dropped, while the default provider's
        // RPS keep their own.
        Assert.Null(lote.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.InformacoesComplementares);
    }

    [Fact]
    public void ExigibilidadeISS_decide_MunicipioIncidencia_e_CodigoPais()
    {
        nfse_talnedex_rtc.tcDadosServico[] servicos = Servicos(ConverteLote());
        // The first RPS gets incidence municipality 3534708 and no country; the second has no
        // municipality but country code 2496.
        Assert.True(servicos[0].MunicipioIncidenciaSpecified);
        Assert.Equal(3534708, servicos[0].MunicipioIncidencia);
        Assert.Null(servicos[0].CodigoPais);
        Assert.False(servicos[1].MunicipioIncidenciaSpecified);
        Assert.Equal("2496", servicos[1].CodigoPais);

        // Removing the second RPS's Tomador also removes CodigoPais, so that code follows from the
        // Tomador data.
        servicos = Servicos(ConverteLote(envio => envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Tomador = null));
        Assert.Null(servicos[1].CodigoPais);
    }

    [Fact]
    public void tpOper_decide_gRefNFSe()
    {
        EnviarLoteRpsEnvio lote = ConverteLote();
        Assert.Equal(TSRTCTpOper.Item2, IBSCBS(lote, 0).tpOper);
        // The first RPS (tpOper Item2) carries one referenced NFS-e key, while the second sets
        // tpOper but has no reference group.
        Assert.Equal(new[] { "35347082211222333000181000000000000125010000000001" }, IBSCBS(lote, 0).gRefNFSe.Items);
        Assert.True(IBSCBS(lote, 1).tpOperSpecified);
        Assert.Null(IBSCBS(lote, 1).gRefNFSe);
        // A tpOper of 7 makes the conversion throw ArgumentException rather than yield a lot.
        Assert.Throws<ArgumentException>(() => ConverteLote(envio => envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.IBSCBS.tpOper = "7"));
    }

    [Fact]
    public void IBSCBS_leva_a_escolha_de_destinatario_imovel_e_documentos()
    {
        EnviarLoteRpsEnvio lote = ConverteLote();
        TCRTCInfoIBSCBS primeiro = IBSCBS(lote, 0), segundo = IBSCBS(lote, 1);
        // The two RPS differ in every choice tested: the final-consumer flag, recipient identified
        // by CNPJ with a national address versus NIF with a foreign one, and property given by
        // registration string versus a foreign address.
        Assert.Equal(TSRTCIndFinal.Item1, primeiro.indFinal);
        Assert.Equal(TSRTCIndFinal.Item0, segundo.indFinal);
        Assert.Equal(ItemChoiceType1.CNPJ, primeiro.dest.ItemElementName);
        Assert.Equal("3550308", ((TCEnderNac)primeiro.dest.end.Item).cMun);
        Assert.Equal(ItemChoiceType1.NIF, segundo.dest.ItemElementName);
        Assert.Equal("US", ((TCEnderExt)segundo.dest.end.Item).cPais);
        Assert.Equal("12345678", primeiro.imovel.Item);
        Assert.Equal("New York", ((TCEnderExtSimples)((TCEnderObraEvento)segundo.imovel.Item).Item).xCidade);

        // Reimbursement documents take three forms: an electronic document key with a CNPJ
        // supplier, a municipal fiscal document, and an other document R-9 of type 99.
        TCRTCListaDoc dfe = primeiro.valores.gReeRepRes[0];
        Assert.Equal(TSRTCTipoChaveDFe.Item2, ((TCRTCListaDocDFe)dfe.Item).tipoChaveDFe);
        Assert.Equal(ItemChoiceType2.CNPJ, dfe.fornec.ItemElementName);
        Assert.Equal(TSRTCTpReeRepRes.Item03, dfe.tpReeRepRes);
        Assert.Equal("150.50", dfe.vlrReeRepRes);
        Assert.Equal("3550308", ((TCRTCListaDocFiscalOutro)segundo.valores.gReeRepRes[0].Item).cMunDocFiscal);
        Assert.Equal("R-9", ((TCRTCListaDocOutro)segundo.valores.gReeRepRes[1].Item).nDoc);
        Assert.Equal(TSRTCTpReeRepRes.Item99, segundo.valores.gReeRepRes[1].tpReeRepRes);
        Assert.Equal("10.5", primeiro.valores.trib.gIBSCBS.gDif.pDifUF);

        lote = ConverteLote(envio =>
        {
            // indDest 0 removes the recipient entirely, and a CEP on the second property replaces
            // the foreign address with the CEP string.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.IBSCBS.indDest = "0";
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.IBSCBS.imovel.end.CEP = "01001000";
        });
        Assert.Null(IBSCBS(lote, 0).dest);
        Assert.Equal("01001000", ((TCEnderObraEvento)IBSCBS(lote, 1).imovel.Item).Item);
    }

    [Fact]
    public void RetornaUf_e_FormataNumero()
    {
        plugin_talnedex_rtc conversor = (plugin_talnedex_rtc)plugin;
        // The lookup ignores letter case, and an unknown code such as XX falls back to AC instead
        // of throwing.
        Assert.Equal(tsUf.SP, conversor.RetornaUf("sp"));
        Assert.Equal(tsUf.AC, conversor.RetornaUf("XX"));
        // Nine digits stay unchanged, 202500000101 becomes 101, and 2025000000 becomes an empty
        // string.
        Assert.Equal("123456789", plugin_talnedex_rtc.FormataNumero("123456789"));
        Assert.Equal("101", plugin_talnedex_rtc.FormataNumero("202500000101"));
        Assert.Equal("", plugin_talnedex_rtc.FormataNumero("2025000000"));
    }

    private static TCRTCInfoIBSCBS IBSCBS(EnviarLoteRpsEnvio lote, int i)
    {
        return lote.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS;
    }

    private static nfse_talnedex_rtc.tcDadosServico[] Servicos(EnviarLoteRpsEnvio lote)
    {
        // ConvertAll keeps the RPS order, so index i here matches ListaRps[i].
        return Array.ConvertAll(lote.LoteRps.ListaRps, rps => rps.InfDeclaracaoPrestacaoServico.Servico);
    }

    private static string Compacto(object pedido)
    {
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(Program.Escreve(pedido));
        // Taking the root's InnerXml drops the root element, and the Replace strips
        // default-namespace declarations so assertions can use bare element names.
        return xml.DocumentElement.InnerXml.Replace(" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"", "");
    }

    private static string Junta(XmlNodeList nos)
    {
        // Joins the texts in document order with a bar; an empty node list gives an empty string.
        string[] textos = new string[nos.Count];

        for (int i = 0; i < nos.Count; i++)
        {
            textos[i] = nos[i].InnerText;
        }

        return string.Join("|", textos);
    }
}
