using System;
using SQLite;

namespace RaldeTra
{
    /// <summary>
    /// One service order, a row of table os; the table is made from this class when the database
    /// opens.
    /// </summary>
    [Table("os")]
    public class os
    {
        [PrimaryKey]
        public int nroos { get; set; }
        public DateTime data { get; set; }
        public bool falhado { get; set; }
        public bool atendido { get; set; }
        public string nroserie { get; set; }
        public string senha { get; set; }
        public string cnome { get; set; }
        public string cender { get; set; }
        public string cnro { get; set; }
        public string ccompl { get; set; }
        public string cbairro { get; set; }
        public string ccidade { get; set; }
        public string modelo { get; set; }
        public string condicao { get; set; }
        public string acessorios { get; set; }
        public string servicos { get; set; }
        public string materiais { get; set; }
        public string motivo { get; set; }
        public string obs { get; set; }
        public string atendimento { get; set; }
    }
}
