/*
 * Six regimes numbered 1 to 6 without Descriptions; 0 names no member.
 */
namespace Lorlaren.Core.Model
{
    public enum DfeRegTribIssqn
    {
        ISSMicroempresaMunicipal = 1,
        ISSEstimativa = 2,
        ISSSociedadeProfissionais = 3,
        ISSCooperativa = 4,
        ISSMEI = 5,
        ISSMEEPP = 6
    }
}
