/*
 * Holds one record as public fields, with string dates and integer flags kept raw, and adds
 * helpers that read them as typed values. The date getters parse text into DateTime, and the flag
 * getters turn 0/1 integers into booleans.
 */
using System;

namespace QUAVITOR.Models
{
    [Serializable]
    public class PremioModelDTO
    {
        public int id_premio;
        public string nome_premio;
        public string descricao;
        public int numero_inscricoes;
        public int contador_inscricoes;
        public float valor_premio;
        public int custo_tokens;
        public int ativo;
        public string imagem1;
        public string imagem2;
        public string imagem3;
        public string imagem4;
        public string imagem5;
        public string imagem6;
        public string data_inicio;
        public string data_termino;
        public int tem_resultados;
        public int tem_inscricoes;
        public int cancelada_sem_inscritos;
        public string tipo_lista;
        public string mensagem_lista;
        public int pode_abrir_resultados2;

        public DateTime GetDataInicio()
        {
            DateTime dt;
            // TryParse follows the current culture and returns false on null or unparseable text,
            // so a bad date gives DateTime.MinValue instead of throwing.
            if (DateTime.TryParse(data_inicio, out dt))
                return dt;
            return DateTime.MinValue;
        }

        public DateTime GetDataTermino()
        {
            DateTime dt;
            if (DateTime.TryParse(data_termino, out dt))
                return dt;
            return DateTime.MinValue;
        }

        public bool EhTreinoGratis()
        {
            // Zero or any negative cost counts as true, so custo_tokens of -1 returns true.
            return custo_tokens <= 0;
        }

        public bool TemResultados()
        {
            // Only exactly 1 counts as set, so a stored 2 or -1 returns false, as in the flag
            // checks below.
            return tem_resultados == 1;
        }

        public bool TemInscricoes()
        {
            return tem_inscricoes == 1;
        }

        public bool CanceladaSemInscritos()
        {
            return cancelada_sem_inscritos == 1;
        }

        public bool PodeAbrirResultados2()
        {
            return pode_abrir_resultados2 == 1;
        }
    }
}
