// Stand-in for Lorlaren's update site (replaces the site that Lorlaren.Atualizador downloads the
// version package from, <site>/lorlaren/<branch>/binarios/<versão>.zip). A local HTTP service on
// 127.0.0.1 and a free port that serves the files of a folder by their path, as a static site
// would: empty path segments are skipped, and a file that isn't there gets 404.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AtualizadorSite
{
    public sealed class SiteAtualizacao : IAsyncDisposable
    {
        private WebApplication _app;

        /// <summary>Base address, without the trailing "/".</summary>
        public string Url { get; private set; }

        /// <summary>Folder whose files are served.</summary>
        public string Pasta { get; private set; }

        public static async Task<SiteAtualizacao> IniciarAsync(string pasta)
        {
            var site = new SiteAtualizacao { Pasta = Path.GetFullPath(pasta) };
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            site._app = builder.Build();
            site._app.Run(site.Servir);
            await site._app.StartAsync();
            site.Url = site._app.Urls.First().TrimEnd('/');
            return site;
        }

        private async Task Servir(HttpContext ctx)
        {
            var partes = (ctx.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            var arquivo = Path.GetFullPath(Path.Combine(new[] { Pasta }.Concat(partes).ToArray()));
            if (!HttpMethods.IsGet(ctx.Request.Method) || !arquivo.StartsWith(Pasta + Path.DirectorySeparatorChar) || !File.Exists(arquivo))
            {
                ctx.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength = new FileInfo(arquivo).Length;
            await ctx.Response.SendFileAsync(arquivo);
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
