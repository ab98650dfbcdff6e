namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedConversaoCadastro_Window
    { }
}
