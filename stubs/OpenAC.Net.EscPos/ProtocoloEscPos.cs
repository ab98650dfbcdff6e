// Stand-in for OpenAC.Net.EscPos. Replaces OpenAC.Net.EscPos.Commom.ProtocoloEscPos: the command set a
// thermal printer speaks.
namespace OpenAC.Net.EscPos.Commom
{
    public enum ProtocoloEscPos
    {
        EscPos,
        EscBema
    }
}
