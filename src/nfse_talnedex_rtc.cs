// The city's ABRASF 2.04 + RTC (IBS/CBS) layout, as XmlSerializer classes: what the plug-in sends.
using System;
using System.Xml.Serialization;

namespace nfse_talnedex_rtc
{
    /// <summary>
    /// XmlRoot puts this root into the ABRASF namespace. Elements of nested types that declare no
    /// namespace inherit it. The other roots below work the same way.
    /// </summary>
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPessoaEmpresa Prestador { get; set; }
        public string Protocolo { get; set; }
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
        public tcIdentificacaoPessoaEmpresa Prestador { get; set; }
    }

    /// <summary>
    /// Faixa holds the first and last NFS-e numbers and Pagina the page, all as text, so each
    /// number is written exactly as given.
    /// </summary>
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPessoaEmpresa Prestador { get; set; }
        public ConsultarNfseFaixaEnvioFaixa Faixa { get; set; }
        public string Pagina { get; set; }
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial { get; set; }
        public string NumeroNfseFinal { get; set; }
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido { get; set; }
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento { get; set; }
    }

    /// <summary>
    /// Id is written as an attribute of InfPedidoCancelamento. The other members become child
    /// elements.
    /// </summary>
    public class tcInfPedidoCancelamento
    {
        [XmlAttribute] public string Id { get; set; }
        public tcIdentificacaoNfse IdentificacaoNfse { get; set; }
        public string CodigoCancelamento { get; set; }
    }

    public class tcIdentificacaoNfse
    {
        public string Numero { get; set; }
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
        /// <summary>
        /// An int with no Specified flag, so it is always written, as 0 when never set.
        /// </summary>
        public int CodigoMunicipio { get; set; }
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps { get; set; }
    }

    /// <summary>
    /// Id and versao are attributes on LoteRps. ListaRps becomes a ListaRps element wrapping one
    /// Rps element per array entry. QuantidadeRps is a separate value, written as set, not counted
    /// from the array.
    /// </summary>
    public class tcLoteRps
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string versao { get; set; }
        public string NumeroLote { get; set; }
        public tcIdentificacaoPessoaEmpresa Prestador { get; set; }
        public int QuantidadeRps { get; set; }
        [XmlArrayItem("Rps")] public tcDeclaracaoPrestacaoServico[] ListaRps { get; set; }
    }

    public class tcIdentificacaoPessoaEmpresa
    {
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// Item is written as Cnpj or Cpf according to ItemElementName. Cnpj is the enum's first
        /// value, so an Item whose choice was never set is written as Cnpj. On read, the element
        /// name sets ItemElementName.
        /// </summary>
        [XmlElement("Cnpj"), XmlElement("Cpf"), XmlChoiceIdentifier("ItemElementName")] public string Item { get; set; }
        [XmlIgnore] public ItemChoiceType ItemElementName { get; set; }
    }

    public enum ItemChoiceType { Cnpj, Cpf }

    public class tcIdentificacaoRps
    {
        public string Numero { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// A signed byte, so text outside -128 to 127 fails to read.
        /// </summary>
        public sbyte Tipo { get; set; }
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico { get; set; }
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps { get; set; }
        /// <summary>
        /// DataType date writes only the calendar part. An unset DateTime is written as the first
        /// day of year 1 rather than omitted.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime Competencia { get; set; }
        public tcDadosServico Servico { get; set; }
        public tcIdentificacaoPessoaEmpresa Prestador { get; set; }
        public tcDadosTomador TomadorServico { get; set; }
        /// <summary>
        /// Typed as object; a null Intermediario is left out of the output.
        /// </summary>
        public object Intermediario { get; set; }
        public sbyte RegimeEspecialTributacao { get; set; }
        /// <summary>
        /// RegimeEspecialTributacao is written only while this flag is true, and on read the flag
        /// is set if the element was present. The same pairing governs every member below that has
        /// a Specified partner.
        /// </summary>
        [XmlIgnore] public bool RegimeEspecialTributacaoSpecified { get; set; }
        /// <summary>
        /// OptanteSimplesNacional and IncentivoFiscal have no flag, so they are always written, as
        /// 0 when unset.
        /// </summary>
        public sbyte OptanteSimplesNacional { get; set; }
        public sbyte IncentivoFiscal { get; set; }
        public string InformacoesComplementares { get; set; }
        public TCRTCInfoIBSCBS IBSCBS { get; set; }
    }

    public class tcInfRps
    {
        [XmlAttribute] public string Id { get; set; }
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
        [XmlElement(DataType = "date")] public DateTime DataEmissao { get; set; }
        public sbyte Status { get; set; }
        /// <summary>
        /// A reference, so a null RpsSubstituido is omitted.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido { get; set; }
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores { get; set; }
        public sbyte IssRetido { get; set; }
        public sbyte ResponsavelRetencao { get; set; }
        public string ItemListaServico { get; set; }
        public int CodigoCnae { get; set; }
        [XmlIgnore] public bool CodigoCnaeSpecified { get; set; }
        public string CodigoTributacaoMunicipio { get; set; }
        /// <summary>
        /// Members are written in declaration order, so CodigoNbs comes between
        /// CodigoTributacaoMunicipio and Discriminacao here. The request type declares it after
        /// CodigoPais.
        /// </summary>
        public string CodigoNbs { get; set; }
        public string Discriminacao { get; set; }
        public int CodigoMunicipio { get; set; }
        public string CodigoPais { get; set; }
        public sbyte ExigibilidadeISS { get; set; }
        public int MunicipioIncidencia { get; set; }
        [XmlIgnore] public bool MunicipioIncidenciaSpecified { get; set; }
    }

    public class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// ValorServicos is always written. Each other value appears only while its flag is true. A
        /// zero deduction with ValorDeducoesSpecified false is omitted; with the flag true it is
        /// written as 0.
        /// </summary>
        public decimal ValorServicos { get; set; }
        public decimal ValorDeducoes { get; set; }
        [XmlIgnore] public bool ValorDeducoesSpecified { get; set; }
        public decimal ValorPis { get; set; }
        [XmlIgnore] public bool ValorPisSpecified { get; set; }
        public decimal ValorCofins { get; set; }
        [XmlIgnore] public bool ValorCofinsSpecified { get; set; }
        public decimal ValorInss { get; set; }
        [XmlIgnore] public bool ValorInssSpecified { get; set; }
        public decimal ValorIr { get; set; }
        [XmlIgnore] public bool ValorIrSpecified { get; set; }
        public decimal ValorCsll { get; set; }
        [XmlIgnore] public bool ValorCsllSpecified { get; set; }
        public decimal OutrasRetencoes { get; set; }
        [XmlIgnore] public bool OutrasRetencoesSpecified { get; set; }
        public decimal ValorIss { get; set; }
        [XmlIgnore] public bool ValorIssSpecified { get; set; }
        public decimal Aliquota { get; set; }
        [XmlIgnore] public bool AliquotaSpecified { get; set; }
        public decimal DescontoIncondicionado { get; set; }
        [XmlIgnore] public bool DescontoIncondicionadoSpecified { get; set; }
        public decimal DescontoCondicionado { get; set; }
        [XmlIgnore] public bool DescontoCondicionadoSpecified { get; set; }
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoPessoaEmpresa IdentificacaoTomador { get; set; }
        public string RazaoSocial { get; set; }
        /// <summary>
        /// Named Item in code but written as an Endereco element.
        /// </summary>
        [XmlElement("Endereco")] public tcEndereco Item { get; set; }
        public tcContato Contato { get; set; }
    }

    public class tcEndereco
    {
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public int CodigoMunicipio { get; set; }
        /// <summary>
        /// Written as the member name, so tsUf.SP gives SP. Reading text that is not one of these
        /// names throws.
        /// </summary>
        public tsUf Uf { get; set; }
        public string Cep { get; set; }
    }

    public enum tsUf { AC, AL, AP, AM, BA, CE, DF, ES, GO, MA, MT, MS, MG, PA, PB, PR, PE, PI, RJ, RN, RS, RO, RR, SC, SP, SE, TO }

    public class tcContato
    {
        /// <summary>
        /// Each Items entry is named by the ItemsElementName entry at the same index, so both
        /// arrays are filled together. Items {a, b} with names {Email, Telefone} gives an Email
        /// element, then a Telefone element.
        /// </summary>
        [XmlElement("Telefone"), XmlElement("Email"), XmlChoiceIdentifier("ItemsElementName")] public string[] Items { get; set; }
        [XmlIgnore] public ItemsChoiceType[] ItemsElementName { get; set; }
    }

    public enum ItemsChoiceType { Telefone, Email }

    public class TCRTCInfoIBSCBS
    {
        /// <summary>
        /// finNFSe, indFinal and indDest have no Specified flag and are always written as their
        /// XmlEnum text. TSRTCFinNFSe has one member, so finNFSe is always 0.
        /// </summary>
        public TSRTCFinNFSe finNFSe { get; set; }
        public TSRTCIndFinal indFinal { get; set; }
        public string cIndOp { get; set; }
        public TSRTCTpOper tpOper { get; set; }
        [XmlIgnore] public bool tpOperSpecified { get; set; }
        /// <summary>
        /// gRefNFSe, dest, imovel and valores are references and are omitted when null.
        /// </summary>
        public TCRTCInfoIBSCBSGRefNFSe gRefNFSe { get; set; }
        public TSRTCTpEnteGov tpEnteGov { get; set; }
        [XmlIgnore] public bool tpEnteGovSpecified { get; set; }
        public TSRTCIndDest indDest { get; set; }
        public TCRTCInfoDestAdq dest { get; set; }
        public TCRTCInfoImovel imovel { get; set; }
        public TCRTCInfoValoresIBSCBS valores { get; set; }
    }

    public class TCRTCInfoIBSCBSGRefNFSe
    {
        /// <summary>
        /// Each array entry becomes its own refNFSe element directly inside gRefNFSe, with no extra
        /// wrapper.
        /// </summary>
        [XmlElement("refNFSe")] public string[] Items { get; set; }
    }

    public class TCRTCInfoDestAdq
    {
        /// <summary>
        /// Same choice mechanism as tcCpfCnpj, with four names. The default ItemElementName is
        /// CNPJ, so an unset choice writes a CNPJ element.
        /// </summary>
        [XmlElement("CNPJ"), XmlElement("CPF"), XmlElement("NIF"), XmlElement("cNaoNIF"), XmlChoiceIdentifier("ItemElementName")] public string Item { get; set; }
        [XmlIgnore] public ItemChoiceType1 ItemElementName { get; set; }
        public string xNome { get; set; }
        public TCEndereco end { get; set; }
        public string fone { get; set; }
        public string email { get; set; }
    }

    public enum ItemChoiceType1 { CNPJ, CPF, NIF, cNaoNIF }

    public class TCEndereco
    {
        /// <summary>
        /// With no choice identifier, the runtime type of Item picks the element: endNac for
        /// TCEnderNac, endExt for TCEnderExt. An object of any other type cannot be serialized.
        /// </summary>
        [XmlElement("endNac", typeof(TCEnderNac)), XmlElement("endExt", typeof(TCEnderExt))] public object Item { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
    }

    public class TCEnderNac
    {
        public string cMun { get; set; }
        public string CEP { get; set; }
    }

    public class TCEnderExt
    {
        public string cPais { get; set; }
        public string cEndPost { get; set; }
        public string xCidade { get; set; }
        public string xEstProvReg { get; set; }
    }

    public class TCRTCInfoImovel
    {
        public string inscImobFisc { get; set; }
        /// <summary>
        /// Picked by runtime type: a string becomes cCIB and a TCEnderObraEvento becomes end, so
        /// only one of them is written.
        /// </summary>
        [XmlElement("cCIB", typeof(string)), XmlElement("end", typeof(TCEnderObraEvento))] public object Item { get; set; }
    }

    public class TCEnderObraEvento
    {
        /// <summary>
        /// A string Item becomes CEP; a TCEnderExtSimples becomes endExt.
        /// </summary>
        [XmlElement("CEP", typeof(string)), XmlElement("endExt", typeof(TCEnderExtSimples))] public object Item { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
    }

    public class TCEnderExtSimples
    {
        public string cEndPost { get; set; }
        public string xCidade { get; set; }
        public string xEstProvReg { get; set; }
    }

    public class TCRTCInfoValoresIBSCBS
    {
        /// <summary>
        /// gReeRepRes becomes a wrapper holding one documentos element per entry. The request side
        /// produces the same shape from a list marked XmlElement.
        /// </summary>
        [XmlArrayItem("documentos")] public TCRTCListaDoc[] gReeRepRes { get; set; }
        public TCRTCInfoTributosIBSCBS trib { get; set; }
    }

    public class TCRTCListaDoc
    {
        /// <summary>
        /// The runtime type picks dFeNacional, docFiscalOutro or docOutro.
        /// </summary>
        [XmlElement("dFeNacional", typeof(TCRTCListaDocDFe)), XmlElement("docFiscalOutro", typeof(TCRTCListaDocFiscalOutro)), XmlElement("docOutro", typeof(TCRTCListaDocOutro))] public object Item { get; set; }
        public TCRTCListaDocFornec fornec { get; set; }
        /// <summary>
        /// Both dates write only the date part. With no Specified flag, they are always present.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime dtEmiDoc { get; set; }
        [XmlElement(DataType = "date")] public DateTime dtCompDoc { get; set; }
        public TSRTCTpReeRepRes tpReeRepRes { get; set; }
        public string xTpReeRepRes { get; set; }
        /// <summary>
        /// Held as text, so whatever string is assigned is written verbatim. The request-side
        /// vlrReeRepRes is a decimal.
        /// </summary>
        public string vlrReeRepRes { get; set; }
    }

    public class TCRTCListaDocDFe
    {
        public TSRTCTipoChaveDFe tipoChaveDFe { get; set; }
        public string xTipoChaveDFe { get; set; }
        public string chaveDFe { get; set; }
    }

    public class TCRTCListaDocFiscalOutro
    {
        public string cMunDocFiscal { get; set; }
        public string nDocFiscal { get; set; }
        public string xDocFiscal { get; set; }
    }

    public class TCRTCListaDocOutro
    {
        public string nDoc { get; set; }
        public string xDoc { get; set; }
    }

    public class TCRTCListaDocFornec
    {
        [XmlElement("CNPJ"), XmlElement("CPF"), XmlElement("NIF"), XmlElement("cNaoNIF"), XmlChoiceIdentifier("ItemElementName")] public string Item { get; set; }
        [XmlIgnore] public ItemChoiceType2 ItemElementName { get; set; }
        public string xNome { get; set; }
    }

    public enum ItemChoiceType2 { CNPJ, CPF, NIF, cNaoNIF }

    public class TCRTCInfoTributosIBSCBS
    {
        public TCRTCInfoTributosSitClas gIBSCBS { get; set; }
    }

    public class TCRTCInfoTributosSitClas
    {
        public string CST { get; set; }
        public string cClassTrib { get; set; }
        public string cCredPres { get; set; }
        public TCRTCInfoTributosTribRegular gTribRegular { get; set; }
        public TCRTCInfoTributosDif gDif { get; set; }
    }

    public class TCRTCInfoTributosTribRegular
    {
        public string CSTReg { get; set; }
        public string cClassTribReg { get; set; }
    }

    public class TCRTCInfoTributosDif
    {
        /// <summary>
        /// The three percentages are text here, while the request holds them as decimals. The
        /// output is whatever string is assigned.
        /// </summary>
        public string pDifUF { get; set; }
        public string pDifMun { get; set; }
        public string pDifCBS { get; set; }
    }

    public enum TSRTCFinNFSe { [XmlEnum("0")] Item0 }

    public enum TSRTCIndFinal { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1 }

    /// <summary>
    /// XmlEnum gives each member's wire text, so Item3 is written and read as 3. Text with no
    /// matching member, such as 6, makes reading throw.
    /// </summary>
    public enum TSRTCTpOper { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4, [XmlEnum("5")] Item5 }

    public enum TSRTCTpEnteGov { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4 }

    public enum TSRTCIndDest { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1 }

    public enum TSRTCTipoChaveDFe { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("9")] Item9 }

    /// <summary>
    /// Codes are two-digit text, so Item01 is written as 01 and a bare 1 matches no member on read.
    /// </summary>
    public enum TSRTCTpReeRepRes { [XmlEnum("01")] Item01, [XmlEnum("02")] Item02, [XmlEnum("03")] Item03, [XmlEnum("04")] Item04, [XmlEnum("99")] Item99 }
}
