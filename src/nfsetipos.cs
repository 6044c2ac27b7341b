// The integrator's request types: what the host hands a plug-in, read with XmlSerializer.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace nfsetipos
{
    /// <summary>
    /// With no XmlRoot, the root element takes the class name, BeltaroConsultarLoteRpsEnvio, with
    /// no namespace, and nested elements carry none either. Program.Le reads request files into
    /// these types.
    /// </summary>
    public class BeltaroConsultarLoteRpsEnvio
    {
        /// <summary>
        /// The property name gives the inner ConsultarLoteRpsEnvio element that wraps the ABRASF
        /// query.
        /// </summary>
        public tcConsultarLoteRps ConsultarLoteRpsEnvio { get; set; }
    }

    public class tcConsultarLoteRps
    {
        public tcIdentificacaoPessoaEmpresa Prestador { get; set; }
        public string Protocolo { get; set; }
    }

    public class BeltaroConsultarNfseRpsEnvio
    {
        public tcConsultarNfseRps ConsultarNfseRpsEnvio { get; set; }
    }

    public class tcConsultarNfseRps
    {
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
        public tcIdentificacaoPessoaEmpresa Prestador { get; set; }
    }

    /// <summary>
    /// The range query is read from an inner ConsultarNfseFaixaEnvio element, though the class is
    /// BeltaroConsultarNfseEnvio.
    /// </summary>
    public class BeltaroConsultarNfseEnvio
    {
        public tcConsultarNfseFaixa ConsultarNfseFaixaEnvio { get; set; }
    }

    public class tcConsultarNfseFaixa
    {
        public tcIdentificacaoPessoaEmpresa Prestador { get; set; }
        public tcFaixaNfse Faixa { get; set; }
        public string Pagina { get; set; }
    }

    public class tcFaixaNfse
    {
        public string NumeroNfseInicial { get; set; }
        public string NumeroNfseFinal { get; set; }
    }

    /// <summary>
    /// Same wrapper pattern for cancellation. The nested classes share names with the outgoing ones
    /// but belong to this namespace, so they are distinct types.
    /// </summary>
    public class BeltaroCancelarNfseEnvio
    {
        public tcCancelarNfse CancelarNfseEnvio { get; set; }
    }

    public class tcCancelarNfse
    {
        public tcPedidoCancelamento Pedido { get; set; }
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento { get; set; }
    }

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
        public int CodigoMunicipio { get; set; }
    }

    public class tcIdentificacaoPessoaEmpresa
    {
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// On read, a Cnpj or Cpf element sets ItemElementName to the matching member, and Item
        /// takes its text.
        /// </summary>
        [XmlElement("Cnpj"), XmlElement("Cpf"), XmlChoiceIdentifier("ItemElementName")] public string Item { get; set; }
        [XmlIgnore] public ItemChoiceType ItemElementName { get; set; }
    }

    public enum ItemChoiceType { Cnpj, Cpf }

    public class tcIdentificacaoRps
    {
        public string Numero { get; set; }
        public string Serie { get; set; }
        public sbyte Tipo { get; set; }
    }

    /// <summary>
    /// Because of XmlElement, both arrays are read from repeated elements directly under the root,
    /// with no wrapping element.
    /// </summary>
    public class BeltaroEnviarLoteRpsEnvio
    {
        public tcEnviarLoteRps EnviarLoteRpsEnvio { get; set; }
        [XmlElement("ComplementoRps")] public tcComplementoRps[] ComplementoRps { get; set; }
        [XmlElement("ComplementoServicos")] public tcComplementoServicos[] ComplementoServicos { get; set; }
    }

    public class tcComplementoRps
    {
        public string Observacao { get; set; }
    }

    public class tcComplementoServicos
    {
        public tcDadosServico Servico { get; set; }
    }

    public class tcEnviarLoteRps
    {
        public tcLoteRps LoteRps { get; set; }
    }

    /// <summary>
    /// Unlike the outgoing lot, CpfCnpj and InscricaoMunicipal sit directly in LoteRps rather than
    /// under Prestador, and there is no versao attribute.
    /// </summary>
    public class tcLoteRps
    {
        [XmlAttribute] public string Id { get; set; }
        public string NumeroLote { get; set; }
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
        public int QuantidadeRps { get; set; }
        [XmlArrayItem("Rps")] public tcDeclaracaoPrestacaoServico[] ListaRps { get; set; }
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico { get; set; }
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps { get; set; }
        [XmlElement(DataType = "date")] public DateTime Competencia { get; set; }
        public tcDadosServico Servico { get; set; }
        public tcIdentificacaoPessoaEmpresa Prestador { get; set; }
        /// <summary>
        /// Read from a Tomador element; the outgoing type names the same data TomadorServico.
        /// </summary>
        public tcDadosTomador Tomador { get; set; }
        public sbyte RegimeEspecialTributacao { get; set; }
        [XmlIgnore] public bool RegimeEspecialTributacaoSpecified { get; set; }
        public sbyte OptanteSimplesNacional { get; set; }
        public sbyte IncentivoFiscal { get; set; }
        public tcIBSCBS IBSCBS { get; set; }
    }

    public class tcInfRps
    {
        [XmlAttribute] public string Id { get; set; }
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
        [XmlElement(DataType = "date")] public DateTime DataEmissao { get; set; }
        public sbyte Status { get; set; }
    }

    public class tcDadosServico
    {
        public tcValores Valores { get; set; }
        public sbyte IssRetido { get; set; }
        public sbyte ResponsavelRetencao { get; set; }
        public string ItemListaServico { get; set; }
        public int CodigoCnae { get; set; }
        /// <summary>
        /// As in the outgoing types, CodigoCnae is read into the int and the flag is set only when
        /// the element is present.
        /// </summary>
        [XmlIgnore] public bool CodigoCnaeSpecified { get; set; }
        public string CodigoTributacaoMunicipio { get; set; }
        public string Discriminacao { get; set; }
        public int CodigoMunicipio { get; set; }
        public string CodigoPais { get; set; }
        public string CodigoNbs { get; set; }
        public sbyte ExigibilidadeISS { get; set; }
    }

    public class tcValores
    {
        /// <summary>
        /// Each optional value is paired with a flag that reading sets when its element is present.
        /// A value with the flag false was absent, not zero.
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
        public tcEndereco Endereco { get; set; }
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
        /// Free text here, while the outgoing tsUf accepts only the listed state names.
        /// </summary>
        public string Uf { get; set; }
        public string Cep { get; set; }
    }

    public class tcContato
    {
        /// <summary>
        /// Separate optional elements here; the outgoing tcContato holds them as a choice array.
        /// </summary>
        public string Telefone { get; set; }
        public string Email { get; set; }
    }

    public class tcIBSCBS
    {
        /// <summary>
        /// Codes stay text here, such as tpOper 3. The outgoing TCRTCInfoIBSCBS uses enums whose
        /// XmlEnum text must match.
        /// </summary>
        public string indFinal { get; set; }
        public string cIndOp { get; set; }
        public string tpOper { get; set; }
        public tcRefNFSe gRefNFSe { get; set; }
        public string tpEnteGov { get; set; }
        public string indDest { get; set; }
        public tcDest dest { get; set; }
        public tcImovel imovel { get; set; }
        public tcValoresIBSCBS valores { get; set; }
    }

    public class tcRefNFSe
    {
        /// <summary>
        /// Each refNFSe element read adds one entry to the list.
        /// </summary>
        [XmlElement("refNFSe")] public List<string> refNFSe { get; set; }
    }

    public class tcDest
    {
        /// <summary>
        /// The element name picks the tcIdentificacaoChoice member, which tcDest and tcFornecedor
        /// share.
        /// </summary>
        [XmlElement("CNPJ"), XmlElement("CPF"), XmlElement("NIF"), XmlElement("cNaoNIF"), XmlChoiceIdentifier("ItemElementName")] public string Item { get; set; }
        [XmlIgnore] public tcIdentificacaoChoice ItemElementName { get; set; }
        public string xNome { get; set; }
        public tcEnd end { get; set; }
        public string fone { get; set; }
        public string email { get; set; }
    }

    public enum tcIdentificacaoChoice { CNPJ, CPF, NIF, cNaoNIF }

    public class tcEnd
    {
        /// <summary>
        /// Reading endNac gives a tcEndNac and sets ItemElementName to endNac. The enum's first
        /// member is endExt, so code that builds one must set the choice to match Item's type.
        /// </summary>
        [XmlElement("endNac", typeof(tcEndNac)), XmlElement("endExt", typeof(tcEndExt)), XmlChoiceIdentifier("ItemElementName")] public object Item { get; set; }
        [XmlIgnore] public tcEndChoice ItemElementName { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
    }

    public enum tcEndChoice { endExt, endNac }

    public class tcEndNac
    {
        public string cMun { get; set; }
        public string CEP { get; set; }
    }

    public class tcEndExt
    {
        public string cPais { get; set; }
        public string cEndPost { get; set; }
        public string xCidade { get; set; }
        public string xEstProvReg { get; set; }
    }

    public class tcImovel
    {
        public string inscImobFisc { get; set; }
        /// <summary>
        /// cCIB and end are separate members and both can be read. The outgoing TCRTCInfoImovel
        /// keeps only one, in its Item.
        /// </summary>
        public string cCIB { get; set; }
        public tcEndImovel end { get; set; }
    }

    public class tcEndImovel
    {
        /// <summary>
        /// CEP and endExt are likewise separate, while TCEnderObraEvento holds one of them.
        /// tcEndExt also carries cPais, which TCEnderExtSimples lacks.
        /// </summary>
        public string CEP { get; set; }
        public tcEndExt endExt { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
    }

    public class tcValoresIBSCBS
    {
        public tcReeRepRes gReeRepRes { get; set; }
        public tcTributosIBSCBS trib { get; set; }
    }

    public class tcReeRepRes
    {
        /// <summary>
        /// Each documentos element under gReeRepRes adds one entry, the same wire shape the
        /// outgoing XmlArrayItem array produces.
        /// </summary>
        [XmlElement("documentos")] public List<tcDocumento> documentos { get; set; }
    }

    public class tcDocumento
    {
        /// <summary>
        /// XmlEnum on tcDocumentosChoiceType maps element names to choice members, so reading
        /// docOutro sets ItemElementName to nDoc and Item to a tcDocOutro.
        /// </summary>
        [XmlElement("dFeNacional", typeof(tcDFeNacional)), XmlElement("docFiscalOutro", typeof(tcDocFiscalOutro)), XmlElement("docOutro", typeof(tcDocOutro)), XmlChoiceIdentifier("ItemElementName")] public object Item { get; set; }
        [XmlIgnore] public tcDocumentosChoiceType ItemElementName { get; set; }
        public tcFornecedor fornec { get; set; }
        /// <summary>
        /// Both dates are read as date-only values, with the time part at midnight.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime dtEmiDoc { get; set; }
        [XmlElement(DataType = "date")] public DateTime dtCompDoc { get; set; }
        public tcTpReeRepRes tpReeRepRes { get; set; }
        public string xTpReeRepRes { get; set; }
        /// <summary>
        /// Read with invariant formatting, so 150.75 parses and 150,75 fails. The outgoing
        /// vlrReeRepRes is text.
        /// </summary>
        public decimal vlrReeRepRes { get; set; }
    }

    public enum tcDocumentosChoiceType { [XmlEnum("dFeNacional")] chaveDFe, [XmlEnum("docFiscalOutro")] nDocFiscal, [XmlEnum("docOutro")] nDoc }

    public class tcDFeNacional
    {
        public string tipoChaveDFe { get; set; }
        public string xTipoChaveDFe { get; set; }
        public string chaveDFe { get; set; }
    }

    public class tcDocFiscalOutro
    {
        public string cMunDocFiscal { get; set; }
        public string nDocFiscal { get; set; }
        public string xDocFiscal { get; set; }
    }

    public class tcDocOutro
    {
        public string nDoc { get; set; }
        public string xDoc { get; set; }
    }

    public class tcFornecedor
    {
        [XmlElement("CNPJ"), XmlElement("CPF"), XmlElement("NIF"), XmlElement("cNaoNIF"), XmlChoiceIdentifier("ItemElementName")] public string Item { get; set; }
        [XmlIgnore] public tcIdentificacaoChoice ItemElementName { get; set; }
        public string xNome { get; set; }
    }

    /// <summary>
    /// Same two-digit wire codes as the outgoing TSRTCTpReeRepRes.
    /// </summary>
    public enum tcTpReeRepRes { [XmlEnum("01")] Item01, [XmlEnum("02")] Item02, [XmlEnum("03")] Item03, [XmlEnum("04")] Item04, [XmlEnum("99")] Item99 }

    public class tcTributosIBSCBS
    {
        public tcGIBSCBS gIBSCBS { get; set; }
    }

    public class tcGIBSCBS
    {
        /// <summary>
        /// Kept as text, so a code such as 010 keeps its leading zero.
        /// </summary>
        public string CST { get; set; }
        public string cClassTrib { get; set; }
        public string cCredPres { get; set; }
        public tcTribRegular gTribRegular { get; set; }
        public tcDif gDif { get; set; }
    }

    public class tcTribRegular
    {
        public string CSTReg { get; set; }
        public string cClassTribReg { get; set; }
    }

    public class tcDif
    {
        /// <summary>
        /// Read as decimals with invariant formatting, so 12.5 becomes 12.5m. The outgoing
        /// TCRTCInfoTributosDif holds these as strings.
        /// </summary>
        public decimal pDifUF { get; set; }
        public decimal pDifMun { get; set; }
        public decimal pDifCBS { get; set; }
    }
}
