namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaCadastro_Window
    { }
}
