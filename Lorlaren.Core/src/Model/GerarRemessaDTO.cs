/*
 * Plain auto-properties carrying ids for remessa generation. FaturaIds stays null until a caller
 * assigns it.
 */
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
    public sealed class GerarRemessaDTO
    {
        public long ContaId { get; set; }
        public long EmpresaId { get; set; }
        public long UsuarioId { get; set; }
        public List<long> FaturaIds { get; set; }
    }
}
