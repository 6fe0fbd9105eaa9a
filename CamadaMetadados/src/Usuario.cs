using System;

namespace CamadaMetadados
{
    /// <summary>
    /// Plain data holder for one user account; it does no validation, so any value a caller sets is
    /// kept as given.
    /// </summary>
    public class Usuario
    {
        /// <summary>
        /// Código do Usuário
        /// </summary>
        public int Idaut { get; set; }
        /// <summary>
        /// Data de Cadastro do Usuário
        /// </summary>
        public DateTime DataCadastro { get; set; }
        /// <summary>
        /// Identificador do Administrador
        /// </summary>
        public String Id { get; set; }
        /// <summary>
        /// Nome do Administrador
        /// </summary>
        public String Nome { get; set; }
        /// <summary>
        /// Email
        /// </summary>
        public String Email { get; set; }
        /// <summary>
        /// Inadimplencia 0 - Não | 1 - Sim
        /// </summary>
        public int Inadimplencia { get; set; }
        /// <summary>
        /// Quantidade de investigações revisadas e publicadas
        /// </summary>
        public int QtImpAdm { get; set; }

        /// <summary>
        /// Id do contato
        /// </summary>
        public int IdContato { get; set; }
        /// <summary>
        /// Endereço de e-mail utilizado pela aplicação
        /// </summary>
        public string ContaSMTP { get; set; }

        /// <summary>
        /// Senha do email utilizado pela aplicação
        /// </summary>
        public string SenhaSMTP { get; set; }

        /// <summary>
        /// Starts every field at a non-null default, so strings read as empty rather than null
        /// until they are loaded.
        /// </summary>
        public Usuario() {
            this.Idaut = 0;
            // 1 January 1900 serves as the "not yet registered" date; code that checks for a
            // missing sign-up date must compare against it, not null.
            this.DataCadastro = new DateTime(1900, 1, 1);
            this.Id = string.Empty;
            this.Nome = string.Empty;
            this.Email = string.Empty;
            // Starts at 0, meaning not in arrears, per the 0/1 rule on the property.
            this.Inadimplencia = 0;
            this.QtImpAdm = 0;
            this.IdContato = 0;
            this.ContaSMTP = string.Empty;
            this.SenhaSMTP = string.Empty;
        }

    }
}
