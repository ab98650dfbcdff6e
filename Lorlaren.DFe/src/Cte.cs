/*
 * Reads a CT-e XML string into the libraries' cteProc type and converts it to the application's
 * transport document model. Both a processed envelope and a bare CT-e are accepted.
 */
using System;
using System.Linq;

namespace Lorlaren.DFe
{
    public sealed class Cte
    {
        public Lorlaren.Core.Model.ConhecimentoTransporte CarregarDeXml(string xmlcontent)
        {
            CTe.Classes.cteProc cte;
            // The "<cteproc" test must come before "<cte", because every envelope also contains
            // "<cte". Lowercasing makes both tests case-insensitive.
            if (xmlcontent.ToLower().Contains("<cteproc"))
            {
                cte = global::DFe.Utils.FuncoesXml.XmlStringParaClasse<CTe.Classes.cteProc>(xmlcontent, false);
            }
            else if (xmlcontent.ToLower().Contains("<cte"))
            {
                // A bare CT-e is wrapped in an empty cteProc so that ToLorlarenConhecimento can
                // read it through the same cteProc.CTe path.
                cte = new CTe.Classes.cteProc
                {
                    CTe = global::DFe.Utils.FuncoesXml.XmlStringParaClasse<CTe.Classes.CTe>(xmlcontent, false)
                };
            }
            else
            {
                throw new ArgumentException("O conteúdo do xml informado não contem as tags <cteproc> ou <cte>");
            }

            return cte.ToLorlarenConhecimento();
        }
    }
}
