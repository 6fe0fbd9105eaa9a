-- Tables and columns that the data layer (CamadaDados) and ThreadBackup read or write, in their
-- plainest form. T-SQL for SQL Server; the SQL Server stand-in (stubs/SqlServerStandIn) makes each
-- new catalog from this script. Flags read as "1"/"0" are INT (never BIT); dates are DATETIME.

CREATE TABLE Processos (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Titulo NVARCHAR(255),
  Situacao INT,
  IdEquipe INT
)

CREATE TABLE DesdProc (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdProcesso INT,
  NrUnificado NVARCHAR(30),
  NrProcesso NVARCHAR(50),
  Autor NVARCHAR(255),
  PteContr NVARCHAR(255),
  IdSecaoOrg INT,
  IdTpAcao INT,
  Encerrado INT,
  PInstancia INT,
  UltImportacao DATETIME,
  RealizaImp INT,
  NotEEquipe INT,
  FlagExportacao INT
)

CREATE TABLE AcomProc (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdProcesso INT,
  IdDesdProc INT,
  NrProcesso NVARCHAR(50),
  Data DATETIME,
  IdTpAcomp INT,
  Interno INT,
  Historico NVARCHAR(MAX),
  Obsv NVARCHAR(MAX),
  Codigo NVARCHAR(100),
  Origem INT,
  Diario NVARCHAR(100),
  IdServico INT
)

CREATE TABLE LitisCons (
  IdProcesso INT,
  IdCliente INT,
  Principal INT,
  NrPasta NVARCHAR(20)
)

CREATE TABLE SecoesOrg (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdOrgao INT,
  Nome NVARCHAR(150)
)

CREATE TABLE Orgaos (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  CodCNJ NVARCHAR(10),
  Nome NVARCHAR(150)
)

CREATE TABLE Auditoria (
  IdTabela INT,
  Tabela NVARCHAR(3),
  Operacao NVARCHAR(1),
  DataHora DATETIME
)

CREATE TABLE Servicos (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdAdvogadoE INT
)

CREATE TABLE Pessoas (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Id NVARCHAR(20),
  Classe NVARCHAR(10),
  Tipo INT,
  Apelido NVARCHAR(100),
  Status INT,
  ControleTime INT,
  IdEmpresa INT,
  FlagExportacao INT
)

CREATE TABLE Empresas (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Razao_Soc NVARCHAR(150)
)

CREATE TABLE Contatos (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdPessoa INT,
  Nome NVARCHAR(150),
  Email NVARCHAR(255),
  EmailP NVARCHAR(255),
  Status INT,
  Telefone NVARCHAR(30),
  TelAlter NVARCHAR(30),
  Fax NVARCHAR(30),
  Celular NVARCHAR(30),
  TelResid NVARCHAR(30),
  CNPJ_CPF NVARCHAR(20),
  DiaNasc INT,
  MesNasc INT,
  ContaSMTP NVARCHAR(255),
  SenhaSMTP NVARCHAR(100)
)

-- No Nome, Email, ContaSMTP or SenhaSMTP here: buscarPorIdUsuario reads those of Contatos after U.*.
CREATE TABLE Usuarios (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Id NVARCHAR(20),
  IdContato INT,
  NomeRede NVARCHAR(100),
  RamalInt NVARCHAR(10),
  Status INT,
  InibeAlertas INT,
  QtImpAdm INT NOT NULL DEFAULT 0
)

CREATE TABLE VinculoCont (
  IdContato INT,
  IdTab INT
)

CREATE TABLE Equipes (
  IdEquipe INT,
  IdPessoa INT
)

CREATE TABLE TabelasC (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Tipo NVARCHAR(2),
  Descricao NVARCHAR(255),
  Referencia1 INT
)

CREATE TABLE Atividades (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Modo INT,
  CreatedOn DATETIME,
  CreatedBy INT,
  Subject NVARCHAR(255),
  Contact NVARCHAR(100),
  ContactId INT,
  BackColor NVARCHAR(20),
  FontColor NVARCHAR(20),
  FontStyle NVARCHAR(50),
  FontSize INT,
  Priority NVARCHAR(10),
  Notes NVARCHAR(MAX),
  Reminder NVARCHAR(10),
  ReminderTime NVARCHAR(5),
  ReminderDate DATETIME,
  Status INT,
  IdPessoa INT,
  IdDesdProc INT,
  IdProcesso INT,
  IdTipoCompr INT,
  EntryId INT,
  FlagTransf INT,
  StartDate DATETIME,
  ShowTimeAs NVARCHAR(10),
  EndDate DATETIME,
  Location NVARCHAR(255),
  AlarmLeadIndex INT,
  AllDay NVARCHAR(1),
  StartTime NVARCHAR(5),
  EndTime NVARCHAR(5),
  TpOrigem NVARCHAR(10),
  IdOrigem INT,
  IdUsuAtribuido INT
)

CREATE TABLE Tarefas (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Subject NVARCHAR(255),
  Notes NVARCHAR(MAX)
)

CREATE TABLE Calendario (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdUsuario INT,
  TipoEvento NVARCHAR(1),
  IdEvento INT,
  Atribuido INT,
  Lembrete INT,
  DireitosUsu INT,
  Concluido INT,
  ProximoAviso DATETIME,
  EnvioEmail DATETIME
)

CREATE TABLE EMails (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdUsuario INT,
  TpTab NVARCHAR(1),
  IdTabela INT,
  Tipo NVARCHAR(1),
  Titulo NVARCHAR(500),
  DeNome NVARCHAR(100),
  DeEmail NVARCHAR(255),
  RespPara NVARCHAR(255),
  Para NVARCHAR(1000),
  CCopia NVARCHAR(1000),
  CCO NVARCHAR(1000),
  Prioridade INT,
  DataHora DATETIME,
  Formato NVARCHAR(1),
  Corpo NVARCHAR(MAX),
  StatusEnv INT,
  DataHoraEnv DATETIME,
  MensErro NVARCHAR(MAX),
  NomeAnexo NVARCHAR(255),
  Anexo VARBINARY(MAX)
)

CREATE TABLE DestEmailM (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdEmail INT,
  IdContato INT,
  Destinat NVARCHAR(255),
  Corpo NVARCHAR(MAX),
  StatusEnv INT,
  MensErro NVARCHAR(MAX),
  Anexo VARBINARY(MAX)
)

CREATE TABLE SiseaSrv (
  HostSMTP NVARCHAR(100),
  PortSMTP INT,
  AutentSMTP INT,
  UserSMTP NVARCHAR(255),
  PasswordSMTP NVARCHAR(100),
  NomeRem NVARCHAR(100),
  EMailRem NVARCHAR(255),
  EMailResp NVARCHAR(255),
  DestAtraso NVARCHAR(1000),
  DestImpressao NVARCHAR(1000),
  DiasAtraso INT,
  DiasAtrsAndam INT,
  DiasEnvioAtraso NVARCHAR(7),
  DestAniv NVARCHAR(1000),
  HoraImport NVARCHAR(5),
  DestImport NVARCHAR(1000),
  CcDestImport INT,
  DestFluxoC NVARCHAR(1000),
  DiasBackup INT,
  ContBackup INT,
  DataIniAndam DATETIME,
  ImportaIdFin INT,
  ServMens NVARCHAR(50),
  PortMens NVARCHAR(10),
  ConsAndAutom INT,
  DataUEAniv DATETIME,
  TipoBackup INT,
  UltBackup DATETIME,
  EMailCompr INT,
  SenhaCobr NVARCHAR(100),
  NomeEMkt NVARCHAR(100),
  EmailEMkt NVARCHAR(255),
  SenhaEMkt NVARCHAR(100),
  ERespEMkt NVARCHAR(255),
  GeraAudiencia INT,
  DiasAtrsEmpr INT,
  DestEmprestimos NVARCHAR(1000)
)

CREATE TABLE Parametros (
  IdCliente INT,
  NM_Pasta NVARCHAR(50),
  LembrImpTel INT,
  DirDocumentos NVARCHAR(255),
  URLCloud NVARCHAR(255),
  UsuarioCloud NVARCHAR(100),
  SenhaCloud NVARCHAR(100)
)

-- One ValorN per TabelasC 'MD' row, numbered from 0 in Idaut order.
CREATE TABLE Cotacoes (
  Data DATETIME,
  Valor0 DECIMAL(18,6), Valor1 DECIMAL(18,6), Valor2 DECIMAL(18,6), Valor3 DECIMAL(18,6), Valor4 DECIMAL(18,6),
  Valor5 DECIMAL(18,6), Valor6 DECIMAL(18,6), Valor7 DECIMAL(18,6), Valor8 DECIMAL(18,6), Valor9 DECIMAL(18,6),
  Valor10 DECIMAL(18,6), Valor11 DECIMAL(18,6), Valor12 DECIMAL(18,6), Valor13 DECIMAL(18,6)
)

CREATE TABLE Bilhetes (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Tipo INT,
  DataHora DATETIME,
  Ramal NVARCHAR(10),
  Numero NVARCHAR(20),
  Duracao INT,
  Valor FLOAT,
  IdPessoa INT,
  IdProcesso INT,
  Justificativa NVARCHAR(MAX),
  FlagTransf INT,
  IdMovFinan INT
)

CREATE TABLE LogPrinter (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Id INT,
  Impressora NVARCHAR(255),
  Usuario NVARCHAR(100),
  Maquina NVARCHAR(100),
  Documento NVARCHAR(500),
  DataHoraT DATETIME,
  NrVias INT,
  IdUsuario INT,
  IdProcesso INT,
  FlagTransf INT,
  PaginasImpr INT,
  ServidorImpNr INT
)

CREATE TABLE LogImportacao (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Executor NVARCHAR(50),
  Fonte_Dados NVARCHAR(50),
  Data DATETIME,
  Duracao INT,
  TProc_Erros INT,
  TProc_Importados INT,
  TProc_Alertas INT,
  TAnd_Importados INT,
  TAnd_Alertas INT,
  Observacao NVARCHAR(MAX)
)

CREATE TABLE ItemLogImp (
  IdLogImp INT,
  NrProcesso NVARCHAR(50),
  Alerta NVARCHAR(MAX)
)

CREATE TABLE Faturas (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  TipoFatura NVARCHAR(10),
  NrFatura NVARCHAR(20),
  NrNFSe NVARCHAR(20),
  Emissao DATETIME,
  PrevPag DATETIME,
  Status NVARCHAR(1),
  IdFilial INT,
  IdMoedaF INT,
  IdCliente INT
)

CREATE TABLE Filiais (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Nome NVARCHAR(150)
)

CREATE TABLE Vencimentos (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdTabela INT,
  TpTabela NVARCHAR(1),
  NrParcela INT,
  Vencimento DATETIME,
  Valor FLOAT,
  Quitado NVARCHAR(1)
)

CREATE TABLE MovFinan (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdVencimento INT,
  Data DATETIME,
  Valor FLOAT
)

CREATE TABLE CtaPagar (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdFornecedor INT,
  IdConta INT,
  IdMoeda INT,
  Historico NVARCHAR(500),
  Status NVARCHAR(1)
)

CREATE TABLE PlContas (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  Descricao NVARCHAR(150)
)

CREATE TABLE Debites (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdPagamento INT,
  IdProcesso INT,
  IdPesSol INT,
  IdMoeda INT,
  Data DATETIME,
  Valor FLOAT,
  DataConcl DATETIME
)

CREATE TABLE Emprestimos (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdTabela INT,
  IdUsuario INT,
  NrVolume NVARCHAR(10),
  DataSEmpr DATETIME,
  DataEmpr DATETIME,
  DataSDev DATETIME,
  DataDev DATETIME,
  Urgente INT,
  Observ NVARCHAR(MAX),
  Quantidade INT,
  Status INT
)

CREATE TABLE EventosCobr (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdRegraC INT,
  Vencimento DATETIME,
  NrParcela INT,
  UsaCheque INT,
  NrCheque INT,
  IdBanco INT,
  Valor FLOAT
)

CREATE TABLE Partidos (
  Idaut INT IDENTITY(1,1) PRIMARY KEY,
  IdCliente INT,
  Status INT
)

-- Rows a new database starts with: the settings are read as one row of SiseaSrv x Parametros,
-- and the movement imports look up the ADMIN user.
INSERT INTO SiseaSrv (ContBackup) VALUES (0)
INSERT INTO Parametros (IdCliente, URLCloud) VALUES (0, '')
INSERT INTO Usuarios (Id, Status) VALUES ('ADMIN', 0)
