/*
 * Named integer codes: -1 through 4, then 99.
 */
namespace Lorlaren.Reports.ReportClass
{
	public enum AcaoRelatorio
	{
		Nenhuma = -1,
		/// <summary>
		/// Implicitly 0, following the -1 above.
		/// </summary>
		Cancelar,
		Visualizar,
		Imprimir,
		ExportarPdf,
		EnviarEmail,
		Design = 99
	}
}
