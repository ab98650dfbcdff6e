/*
 * Holds one entry of a report list: a numeric id and a title.
 */
namespace Lorlaren.Reports.ViewModel
{
    public class Relatorio
    {
        public int Id { get; set; }

        public string Titulo { get; set; }
    }
}
