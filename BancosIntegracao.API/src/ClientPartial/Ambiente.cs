/*
 * Names the two target environments with explicit values 1 and 2; default(Ambiente) is 0 and
 * matches neither.
 */
namespace BancosIntegracao.API.ClientPartial;
public enum Ambiente { Producao = 1, Homologacao = 2 }
