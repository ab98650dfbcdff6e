using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    public static class DfeTransporteBll
    {
        /// <summary>
        /// Saves DadosTransporte and its volumes; stored volumes no longer listed are deleted. A
        /// DFe without transport data loses the stored one.
        /// </summary>
        public static void Salvar(Dfe dfe, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

            if (dfe.DadosTransporte == null)
            {
                Excluir(dfe, conexao);
                return;
            }

            dfe.DadosTransporte.Dfe = dfe;
            new DfeTransporteDal(conexao).Salvar(dfe.DadosTransporte);

            var volumes = dfe.DadosTransporte.Volumes;
            foreach (var volume in new DfeTransporteVolumeDal(conexao).Listar(dfe.DadosTransporte).Where(v => volumes == null || !volumes.Exists(d => d.Id == v.Id)))
                new DfeTransporteVolumeDal(conexao).Excluir(volume.Id);
            if (volumes != null)
            {
                foreach (var volume in volumes)
                {
                    volume.Dfe = dfe;
                    new DfeTransporteVolumeDal(conexao).Salvar(volume);
                }
            }
        }

        /// <summary>
        /// Volumes go first, then the transport row; nothing is done when none is stored.
        /// </summary>
        public static void Excluir(Dfe dfe, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

            var transporte = new DfeTransporteDal(conexao).Carregar(dfe, CargaBusca.Simples);
            if (transporte == null)
                return;
            foreach (var volume in new DfeTransporteVolumeDal(conexao).Listar(transporte))
                new DfeTransporteVolumeDal(conexao).Excluir(volume.Id);
            new DfeTransporteDal(conexao).Excluir(dfe);
        }
    }
}
