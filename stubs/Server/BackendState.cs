// Stand-in for the QUAVITOR PHP backend's database and rules: players and login sessions, prizes, questions,
// registrations, mission sessions, free attempts, results, rankings and claims. Loaded from server-data.json,
// then kept in memory (one lock). Every answer is the JSON object the calling script parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuavitorServer
{
    public class Jogador
    {
        public int id_usuario;
        public string email;
        public string password;
        public string nome;
        public string nickname;
        public int tokens;
    }

    public class Premio
    {
        public int id_premio;
        public string nome_premio;
        public string descricao;
        public int numero_inscricoes;   // minimum registrations
        public double valor_premio;
        public int custo_tokens;        // 0 = free daily training
        public int ativo = 1;
        public string[] imagens;        // relative names (img/...) or absolute URLs
        public int inicio_min;          // minutes from the server's start
        public int fim_min;
        [JsonIgnore] public DateTime Inicio;
        [JsonIgnore] public DateTime Fim;
    }

    public class Pergunta
    {
        public int id_pergunta;
        public string localizacao;
        public string pergunta;
        public string hipotese1;
        public string hipotese2;
        public string hipotese3;
        public string resposta_certa;   // "1", "2" or "3"
    }

    public class Inscricao
    {
        public int id_usuario;
        public int id_premio;
        public int tokens_pagos;
        public int minutos;
        [JsonIgnore] public DateTime Data;
    }

    public class Resultado
    {
        public int id_resultado;
        public int id_usuario;
        public int id_premio;
        public int numero_respostas_certas;
        public int numero_pontos_total;
        public int tempo_total;                 // seconds
        public int tempo_total_centisegundos;
        public int minutos;
        public int[] id_perguntas = new int[8];
        public string[] respostas_dadas = new string[8];
        [JsonIgnore] public DateTime Data;
        [JsonIgnore] public DateTime? Reivindicacao;
    }

    public class SessaoLogin
    {
        public int id_sessao;
        public string auth_token;
        public int id_usuario;
        public DateTime expira;
        public bool terminada;
    }

    public class SessaoMissao
    {
        public int id_sessao;
        public string token_sessao;
        public int id_usuario;
        public int id_premio;
        public string estado;   // "aberta", "finalizada", "cancelada"
        public DateTime inicio;
        public string motivo;
    }

    public class DadosServidor
    {
        public List<Jogador> jogadores = new List<Jogador>();
        public List<Premio> premios = new List<Premio>();
        public List<Pergunta> perguntas = new List<Pergunta>();
        public List<Inscricao> inscricoes = new List<Inscricao>();
        public List<Resultado> resultados = new List<Resultado>();
    }

    public sealed class BackendState
    {
        public const string MsgSessaoInvalida = "Sessão inválida ou expirada. Faça login novamente.";
        public const int LimiteTentativasDiarias = 3;

        public readonly object Lock = new object();
        public string BaseUrl = "";
        public DateTime Arranque;
        public List<Jogador> Jogadores;
        public List<Premio> Premios;
        public List<Pergunta> Perguntas;
        public List<Inscricao> Inscricoes;
        public List<Resultado> Resultados;
        public List<SessaoLogin> Logins = new List<SessaoLogin>();
        public List<SessaoMissao> Sessoes = new List<SessaoMissao>();

        int proximoResultado = 1;

        public static BackendState Load(string file)
        {
            var opts = new JsonSerializerOptions { IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            DadosServidor d = JsonSerializer.Deserialize<DadosServidor>(File.ReadAllText(file), opts);
            DateTime agora = DateTime.Now;
            DateTime t0 = new DateTime(agora.Year, agora.Month, agora.Day, agora.Hour, agora.Minute, agora.Second, DateTimeKind.Local);

            var s = new BackendState
            {
                Arranque = t0,
                Jogadores = d.jogadores, Premios = d.premios, Perguntas = d.perguntas,
                Inscricoes = d.inscricoes, Resultados = d.resultados
            };
            foreach (Premio p in s.Premios) { p.Inicio = t0.AddMinutes(p.inicio_min); p.Fim = t0.AddMinutes(p.fim_min); }
            foreach (Inscricao i in s.Inscricoes) i.Data = t0.AddMinutes(i.minutos);
            foreach (Resultado r in s.Resultados)
            {
                r.Data = t0.AddMinutes(r.minutos);
                if (r.tempo_total == 0) r.tempo_total = (int)Math.Round(r.tempo_total_centisegundos / 100.0);
                s.proximoResultado = Math.Max(s.proximoResultado, r.id_resultado + 1);
            }
            return s;
        }

        // endpoint = "login.php" etc.; form = query + body fields; bearer = token of "Authorization: Bearer". null = unknown endpoint.
        public Dictionary<string, object> Handle(string endpoint, Dictionary<string, string> form, string bearer)
        {
            lock (Lock)
            {
                DateTime agora = DateTime.Now;
                switch (endpoint)
                {
                    case "login.php": return Login(form, agora);
                    case "get_perguntas.php": return J("ok", true, "msg", "Perguntas carregadas.", "perguntas", Perguntas);
                    case "get_premios.php":
                        return J("ok", true, "msg", "Prémios carregados.",
                            "premios", Premios.Where(p => p.ativo == 1).Select(p => PremioJson(p, agora)).ToList());
                    case "logout.php": case "get_estado_missao.php": case "inscrever_missao.php":
                    case "get_tentativas_gratis.php": case "iniciar_missao.php": case "finalizar_missao.php":
                    case "cancelar_missao.php": case "get_resultados_premios.php": case "get_resultados_premio.php":
                    case "reivindicar_premio.php":
                        break;
                    default: return null;
                }

                string token = Campo(form, "auth_token");
                if (string.IsNullOrEmpty(token)) token = bearer;
                SessaoLogin login = Logins.Find(l => !string.IsNullOrEmpty(token) && l.auth_token == token && !l.terminada && l.expira > agora);
                Jogador eu = login == null ? null : Jogadores.Find(j => j.id_usuario == login.id_usuario);
                if (eu == null) return Erro(MsgSessaoInvalida);

                int idUsuario = Int(form, "id_usuario");
                if (idUsuario > 0 && idUsuario != eu.id_usuario) return Erro("O utilizador não corresponde ao login.");

                switch (endpoint)
                {
                    case "logout.php":
                        login.terminada = true;
                        return J("ok", true, "msg", "Logout efetuado.", "id_sessao", login.id_sessao, "id_usuario", eu.id_usuario);
                    case "get_estado_missao.php": return Estado(eu, Int(form, "id_premio"), agora);
                    case "inscrever_missao.php": return Inscrever(eu, Int(form, "id_premio"), agora);
                    case "get_tentativas_gratis.php": return Tentativas(eu, Int(form, "id_premio"), agora);
                    case "iniciar_missao.php": return Iniciar(eu, Int(form, "id_premio"), agora);
                    case "finalizar_missao.php": return Finalizar(eu, form, agora);
                    case "cancelar_missao.php": return Cancelar(eu, Campo(form, "token_sessao"), Campo(form, "motivo"));
                    case "get_resultados_premios.php":
                        return J("ok", true, "msg", "Resultados carregados.", "premios", Premios
                            .Where(p => p.ativo == 1 && agora >= p.Fim)
                            .OrderByDescending(p => p.Fim)
                            .Select(p => { var d = PremioJson(p, agora); d["vencedores"] = Vencedores(p, agora).Select(LinhaJson).ToList(); return d; })
                            .ToList());
                    case "get_resultados_premio.php": return ResultadosPremio(Int(form, "id_premio"), agora);
                    default: return Reivindicar(eu, Int(form, "id_resultado"), agora);
                }
            }
        }

        Dictionary<string, object> Login(Dictionary<string, string> form, DateTime agora)
        {
            string email = Campo(form, "email").Trim();
            string password = Campo(form, "password");
            if (email.Length == 0 || password.Length == 0) return Erro("Preencha o email e a password.");

            Jogador j = Jogadores.Find(x => string.Equals(x.email, email, StringComparison.OrdinalIgnoreCase));
            if (j == null || j.password != password) return Erro("Email ou password incorretos.");

            var s = new SessaoLogin { id_sessao = Logins.Count + 1, auth_token = NovoToken(), id_usuario = j.id_usuario, expira = agora.AddHours(24) };
            Logins.Add(s);
            return J("ok", true, "msg", "Login efetuado com sucesso.", "id_usuario", j.id_usuario, "nome", j.nome,
                "nickname", j.nickname, "email", j.email, "numero_tokens", j.tokens, "auth_token", s.auth_token,
                "sessao_expira_em", F(s.expira));
        }

        Dictionary<string, object> Estado(Jogador eu, int idPremio, DateTime agora)
        {
            Premio p = PremioPorId(idPremio);
            if (p == null) return Erro("Prémio não encontrado.");
            int usadas = p.custo_tokens <= 0 ? TentativasHoje(eu, p, agora) : 0;
            return J("ok", true, "msg", "Estado da missão.",
                "inscrito", Inscricoes.Any(i => i.id_premio == p.id_premio && i.id_usuario == eu.id_usuario),
                "ja_jogou", Resultados.Any(r => r.id_premio == p.id_premio && r.id_usuario == eu.id_usuario),
                "eh_treino_gratis", p.custo_tokens <= 0,
                "tentativas_restantes", p.custo_tokens <= 0 ? Math.Max(0, LimiteTentativasDiarias - usadas) : 0,
                "tentativas_usadas", usadas,
                "limite_tentativas_diarias", LimiteTentativasDiarias,
                "numero_tokens", eu.tokens);
        }

        Dictionary<string, object> Inscrever(Jogador eu, int idPremio, DateTime agora)
        {
            Premio p = PremioPorId(idPremio);
            if (p == null) return Erro("Prémio não encontrado.");
            if (p.custo_tokens <= 0) return Erro("O treino gratuito não precisa de inscrição.");
            if (agora >= p.Inicio) return Erro("As inscrições para esta missão já fecharam.");
            if (Inscricoes.Any(i => i.id_premio == p.id_premio && i.id_usuario == eu.id_usuario)) return Erro("Já está inscrito nesta missão.");
            if (eu.tokens < p.custo_tokens) return J("ok", false, "msg", "SEM_TOKENS", "numero_tokens", eu.tokens);

            eu.tokens -= p.custo_tokens;
            Inscricoes.Add(new Inscricao { id_usuario = eu.id_usuario, id_premio = p.id_premio, tokens_pagos = p.custo_tokens, Data = agora });
            return J("ok", true, "msg", "Inscrição efetuada.", "numero_tokens", eu.tokens);
        }

        Dictionary<string, object> Tentativas(Jogador eu, int idPremio, DateTime agora)
        {
            Premio p = PremioPorId(idPremio);
            if (p == null) return J("ok", false, "msg", "Prémio não encontrado.", "erro", "PREMIO_INEXISTENTE");
            if (p.custo_tokens > 0) return J("ok", false, "msg", "Esta missão não é um treino gratuito.", "erro", "NAO_GRATIS", "id_premio", p.id_premio);
            int usadas = TentativasHoje(eu, p, agora);
            return J("ok", true, "msg", "Tentativas de hoje.", "id_premio", p.id_premio, "id_usuario", eu.id_usuario,
                "tentativas_usadas", usadas, "tentativas_restantes", Math.Max(0, LimiteTentativasDiarias - usadas),
                "limite_tentativas_diarias", LimiteTentativasDiarias, "data_ref", agora.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "erro", "");
        }

        Dictionary<string, object> Iniciar(Jogador eu, int idPremio, DateTime agora)
        {
            Premio p = PremioPorId(idPremio);
            if (p == null) return Erro("Prémio não encontrado.");
            if (agora < p.Inicio || agora >= p.Fim || Cancelada(p, agora)) return Erro("A missão não está a decorrer.");
            if (p.custo_tokens > 0)
            {
                if (!Inscricoes.Any(i => i.id_premio == p.id_premio && i.id_usuario == eu.id_usuario)) return Erro("Não está inscrito nesta missão.");
                if (Resultados.Any(r => r.id_premio == p.id_premio && r.id_usuario == eu.id_usuario)) return Erro("Já realizou esta missão.");
            }
            else if (TentativasHoje(eu, p, agora) >= LimiteTentativasDiarias)
            {
                return Erro("Tentativas esgotadas de hoje.");
            }

            bool cancelouAntiga = false;
            foreach (SessaoMissao antiga in Sessoes.Where(x => x.id_usuario == eu.id_usuario && x.id_premio == p.id_premio && x.estado == "aberta"))
            {
                antiga.estado = "cancelada";
                antiga.motivo = "Substituída por uma nova sessão.";
                cancelouAntiga = true;
            }

            var s = new SessaoMissao
            {
                id_sessao = Sessoes.Count + 1, token_sessao = NovoToken(), id_usuario = eu.id_usuario, id_premio = p.id_premio,
                estado = "aberta", inicio = agora
            };
            Sessoes.Add(s);
            return J("ok", true, "msg", "Missão iniciada.", "id_sessao", s.id_sessao, "token_sessao", s.token_sessao,
                "id_premio", p.id_premio, "id_usuario", eu.id_usuario, "reutilizada", false,
                "sessao_antiga_cancelada", cancelouAntiga, "data_inicio_servidor", F(agora));
        }

        Dictionary<string, object> Finalizar(Jogador eu, Dictionary<string, string> form, DateTime agora)
        {
            string token = Campo(form, "token_sessao");
            SessaoMissao s = Sessoes.Find(x => token.Length > 0 && x.token_sessao == token && x.id_usuario == eu.id_usuario);
            int idPremio = Int(form, "id_premio");
            if (s == null || (idPremio > 0 && s.id_premio != idPremio)) return Erro("Sessão de missão não encontrada.");
            if (s.estado != "aberta") return Erro("Esta sessão de missão já foi fechada ou cancelada.");

            double segundos;
            double.TryParse(Campo(form, "tempo_total").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out segundos);
            var r = new Resultado
            {
                id_resultado = proximoResultado++, id_usuario = eu.id_usuario, id_premio = s.id_premio,
                numero_respostas_certas = Int(form, "numero_respostas_certas"), numero_pontos_total = Int(form, "numero_pontos_total"),
                tempo_total = (int)Math.Round(segundos), tempo_total_centisegundos = (int)Math.Round(segundos * 100), Data = agora
            };
            for (int i = 0; i < 8; i++)
            {
                r.id_perguntas[i] = Int(form, "id_pergunta" + (i + 1));
                r.respostas_dadas[i] = Campo(form, "resposta_dada" + (i + 1));
            }
            Resultados.Add(r);
            s.estado = "finalizada";

            int tentativa = Resultados.Count(x => x.id_premio == r.id_premio && x.id_usuario == eu.id_usuario);
            return J("ok", true, "msg", "Resultado registado.", "id_resultado", r.id_resultado, "id_sessao", s.id_sessao,
                "numero_respostas_certas", r.numero_respostas_certas, "numero_pontos_total", r.numero_pontos_total,
                "tempo_total", r.tempo_total, "tentativa_numero", tentativa);
        }

        Dictionary<string, object> Cancelar(Jogador eu, string token, string motivo)
        {
            SessaoMissao s = Sessoes.Find(x => token.Length > 0 && x.token_sessao == token && x.id_usuario == eu.id_usuario);
            if (s == null) return J("ok", false, "msg", "Sessão de missão não encontrada.", "erro", "SESSAO_INEXISTENTE");
            Premio p = PremioPorId(s.id_premio);
            if (s.estado != "aberta")
                return J("ok", false, "msg", "Esta sessão de missão já foi fechada.", "erro", "SESSAO_FECHADA", "id_sessao", s.id_sessao, "id_premio", s.id_premio);
            s.estado = "cancelada";
            s.motivo = motivo;
            return J("ok", true, "msg", "Sessão de missão cancelada.", "id_sessao", s.id_sessao, "id_premio", s.id_premio,
                "missao_paga", p != null && p.custo_tokens > 0, "erro", "");
        }

        Dictionary<string, object> ResultadosPremio(int idPremio, DateTime agora)
        {
            Premio p = PremioPorId(idPremio);
            if (p == null) return Erro("Prémio não encontrado.");

            bool terminou = agora >= p.Fim;
            bool cancelada = Cancelada(p, agora);
            List<Resultado> ranking = cancelada ? new List<Resultado>() : Ranking(p);
            List<Resultado> vencedores = cancelada ? new List<Resultado>() : Vencedores(p, agora);
            List<Inscricao> inscritos = Inscricoes.Where(i => i.id_premio == p.id_premio).OrderBy(i => i.Data).ToList();

            string tipo, mensagem;
            if (cancelada) { tipo = "inscricoes_insuficientes"; mensagem = "Não houve resultados nesta missão, por inscrições insuficientes. Tokens devolvidos."; }
            else if (ranking.Count == 0 && p.custo_tokens <= 0) { tipo = "sem_resultados_treino"; mensagem = "Não houve resultados neste treino."; }
            else if (ranking.Count == 0) { tipo = "sem_resultados"; mensagem = "Não houve resultados nesta missão."; }
            else { tipo = "com_resultados"; mensagem = terminou ? "Resultados finais." : "Resultados provisórios."; }

            return J("ok", true, "msg", "Resultados carregados.", "premio", PremioJson(p, agora),
                "tipo_resultado", tipo, "mensagem", mensagem,
                "cancelada_sem_inscritos", cancelada ? 1 : 0,
                "tem_resultados", ranking.Count > 0 ? 1 : 0,
                "tem_inscritos", inscritos.Count > 0 ? 1 : 0,
                "pode_abrir_detalhe_resultado", terminou ? 1 : 0,
                "valor_por_vencedor", vencedores.Count > 0 ? Math.Round(p.valor_premio / vencedores.Count, 2) : 0.0,
                "vencedores", vencedores.Select(LinhaJson).ToList(),
                "ranking", ranking.Select(LinhaJson).ToList(),
                "inscritos", !cancelada ? new List<Dictionary<string, object>>() : inscritos.Select(i =>
                {
                    Resultado r = Resultados.Find(x => x.id_premio == p.id_premio && x.id_usuario == i.id_usuario);
                    return J("id_resultado", r == null ? 0 : r.id_resultado, "id_usuario", i.id_usuario, "nickname", Nickname(i.id_usuario),
                        "jogou", r == null ? "nao" : "sim", "tokens_devolvidos", i.tokens_pagos,
                        "data_inscricao", F(i.Data), "data_resultado", r == null ? null : F(r.Data));
                }).ToList());
        }

        Dictionary<string, object> Reivindicar(Jogador eu, int idResultado, DateTime agora)
        {
            Resultado r = Resultados.Find(x => x.id_resultado == idResultado);
            if (r == null) return Erro("Resultado não encontrado.");
            if (r.id_usuario != eu.id_usuario) return Erro("Este resultado não lhe pertence.");
            Premio p = PremioPorId(r.id_premio);
            if (p == null || p.custo_tokens <= 0) return Erro("Os treinos gratuitos não têm prémio a reivindicar.");
            if (agora < p.Fim) return Erro("A missão ainda não terminou.");
            if (!Vencedores(p, agora).Contains(r)) return Erro("Este resultado não é vencedor.");
            if (r.Reivindicacao != null) return Erro("Este prémio já foi reivindicado.");

            r.Reivindicacao = agora;
            return J("ok", true, "msg", "Prémio reivindicado.", "id_resultado", r.id_resultado, "id_premio", p.id_premio,
                "data_reivindicacao", F(agora), "email_admin_ok", 0, "email_premiado_ok", 0);
        }

        // ---- rules shared by the answers ----

        // A paid prize that ended below its minimum registrations.
        bool Cancelada(Premio p, DateTime agora)
        {
            return p.custo_tokens > 0 && agora >= p.Fim && Inscricoes.Count(i => i.id_premio == p.id_premio) < p.numero_inscricoes;
        }

        int TentativasHoje(Jogador eu, Premio p, DateTime agora)
        {
            return Sessoes.Count(s => s.id_usuario == eu.id_usuario && s.id_premio == p.id_premio && s.inicio.Date == agora.Date);
        }

        // Most correct answers, then most points, then least time.
        List<Resultado> Ranking(Premio p)
        {
            return Resultados.Where(r => r.id_premio == p.id_premio)
                .OrderByDescending(r => r.numero_respostas_certas).ThenByDescending(r => r.numero_pontos_total)
                .ThenBy(r => r.tempo_total_centisegundos).ThenBy(r => r.Data).ThenBy(r => r.id_resultado).ToList();
        }

        // First place (ties included), once the prize has ended.
        List<Resultado> Vencedores(Premio p, DateTime agora)
        {
            List<Resultado> ranking = Ranking(p);
            if (agora < p.Fim || ranking.Count == 0 || Cancelada(p, agora)) return new List<Resultado>();
            Resultado a = ranking[0];
            return ranking.Where(r => r.numero_respostas_certas == a.numero_respostas_certas && r.numero_pontos_total == a.numero_pontos_total
                && r.tempo_total_centisegundos == a.tempo_total_centisegundos).ToList();
        }

        Dictionary<string, object> PremioJson(Premio p, DateTime agora)
        {
            int inscritos = Inscricoes.Count(i => i.id_premio == p.id_premio);
            bool temResultados = Resultados.Any(r => r.id_premio == p.id_premio);
            bool cancelada = Cancelada(p, agora);
            string tipo, mensagem;
            if (p.custo_tokens <= 0) { tipo = "treino"; mensagem = agora >= p.Fim ? "Treino diário terminado." : "Treino diário gratuito."; }
            else if (cancelada) { tipo = "cancelada"; mensagem = "Não houve inscrições suficientes. Tokens devolvidos."; }
            else if (agora < p.Inicio) { tipo = "por_iniciar"; mensagem = "Inscrições abertas."; }
            else if (agora < p.Fim) { tipo = "a_decorrer"; mensagem = "Missão a decorrer."; }
            else { tipo = "terminada"; mensagem = "Missão terminada."; }

            var d = J("id_premio", p.id_premio, "nome_premio", p.nome_premio, "descricao", p.descricao,
                "numero_inscricoes", p.numero_inscricoes, "contador_inscricoes", inscritos, "valor_premio", p.valor_premio,
                "custo_tokens", p.custo_tokens, "ativo", p.ativo);
            for (int k = 0; k < 6; k++)
            {
                string img = p.imagens != null && k < p.imagens.Length ? p.imagens[k] : null;
                if (!string.IsNullOrWhiteSpace(img) && !img.StartsWith("http://") && !img.StartsWith("https://"))
                    img = BaseUrl + img.TrimStart('/');
                d["imagem" + (k + 1)] = string.IsNullOrWhiteSpace(img) ? null : img;
            }
            d["data_inicio"] = F(p.Inicio);
            d["data_termino"] = F(p.Fim);
            d["tem_resultados"] = temResultados ? 1 : 0;
            d["tem_inscricoes"] = inscritos > 0 ? 1 : 0;
            d["cancelada_sem_inscritos"] = cancelada ? 1 : 0;
            d["tipo_lista"] = tipo;
            d["mensagem_lista"] = mensagem;
            d["pode_abrir_resultados2"] = agora >= p.Inicio ? 1 : 0;
            return d;
        }

        Dictionary<string, object> LinhaJson(Resultado r)
        {
            return J("id_resultado", r.id_resultado, "id_usuario", r.id_usuario, "nickname", Nickname(r.id_usuario),
                "numero_respostas_certas", r.numero_respostas_certas, "numero_pontos_total", r.numero_pontos_total,
                "tempo_total", r.tempo_total, "tempo_total_centisegundos", r.tempo_total_centisegundos,
                "data_resultado", F(r.Data), "data_reivindicacao", r.Reivindicacao == null ? null : F(r.Reivindicacao.Value));
        }

        Premio PremioPorId(int id) { return Premios.Find(p => p.id_premio == id && p.ativo == 1); }

        string Nickname(int idUsuario)
        {
            Jogador j = Jogadores.Find(x => x.id_usuario == idUsuario);
            return j == null ? "" : j.nickname;
        }

        static string NovoToken() { return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"); }

        static string F(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

        static string Campo(Dictionary<string, string> form, string k)
        {
            string v;
            return form != null && form.TryGetValue(k, out v) && v != null ? v : "";
        }

        static int Int(Dictionary<string, string> form, string k)
        {
            int v;
            return int.TryParse(Campo(form, k).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        static Dictionary<string, object> Erro(string msg) { return J("ok", false, "msg", msg); }

        static Dictionary<string, object> J(params object[] kv)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i + 1 < kv.Length; i += 2)
                d[(string)kv[i]] = kv[i + 1];
            return d;
        }
    }
}
