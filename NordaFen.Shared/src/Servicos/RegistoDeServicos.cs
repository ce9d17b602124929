using System;
using System.Net.Http;

using Microsoft.Extensions.DependencyInjection;

namespace NordaFen.Shared.Servicos;

public static class RegistoDeServicos
{
	/// <summary>
	/// O que as duas aplicações precisam: o cliente da API, o estado da sessão
	/// e o descarregador.
	/// </summary>
	public static IServiceCollection AddServicosPartilhados(this IServiceCollection servicos, Uri enderecoDaApi)
	{
		// Scoped, so each scope gets one session state that its ClienteDaApi also receives.
		servicos.AddScoped<EstadoDeSessao>();
		servicos.AddScoped<IDescarregador, Descarregador>();
		// Named client: every ClienteDaApi built below uses the same base address.
		servicos.AddHttpClient("ClienteDaApi", http => http.BaseAddress = enderecoDaApi);
		// ClienteDaApi is built by hand so it gets the named client rather than a default
		// HttpClient.
		servicos.AddScoped(s => new ClienteDaApi(
			s.GetRequiredService<IHttpClientFactory>().CreateClient("ClienteDaApi"),
			s.GetRequiredService<EstadoDeSessao>()));

		return servicos;
	}
}
