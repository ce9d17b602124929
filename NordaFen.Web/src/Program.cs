using NordaFen.Contracts;
using NordaFen.Shared;
using NordaFen.Shared.Servicos;
using NordaFen.Web;

// Arranque da versão web: as mesmas páginas num navegador, que chamam o servidor da API por HTTP
// (Api:Endereco). É aqui que abrem os links dos convites e da palavra-passe (Portal:Endereco).
CulturaDaAplicacao.Fixar();

var construtor = WebApplication.CreateBuilder(args);
// Os ficheiros da biblioteca (o Bootstrap, o descarregar.js) também fora do Development, ao correr
// da compilação; publicado não há manifesto e nada muda.
construtor.WebHost.UseStaticWebAssets();
construtor.Services.AddRazorComponents().AddInteractiveServerComponents();

var enderecoDaApi = construtor.Configuration["Api:Endereco"]
    ?? throw new InvalidOperationException("Falta Api:Endereco, o endereço do servidor da API.");
// Uma só barra no fim, para os caminhos dos pedidos ficarem debaixo da raiz da API.
construtor.Services.AddServicosPartilhados(new Uri(enderecoDaApi.TrimEnd('/') + "/"));
construtor.Services.AddSingleton<IFormFactor, FormFactor>();
construtor.Services.AddScoped<IArmazemDeSessao, ArmazemNoNavegador>();
// Sem ICopiasDeSeguranca nem IConfiguracaoDoEmail: são da versão instalada, e o menu esconde-os.

var app = construtor.Build();
app.UseAntiforgery();
app.MapStaticAssets();
// As páginas estão na biblioteca partilhada: cada rota dela tem o seu endereço aqui.
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(Routes).Assembly);
app.Run();
