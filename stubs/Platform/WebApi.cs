// Stand-in for the platform's web API host: a holder that builds an ASP.NET Core host on the URL of
// the WebApiUrl setting, with the module's services and pipeline, MVC's conventional routing, and
// Newtonsoft.Json for the JSON tokens the controllers answer with.
using System;
using System.Configuration;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace VCLib.WebApi.Holders
{
    public abstract class WebApiHolder : KeyedStores.KeyedStoreBase<string, object>
    {
        WebApplication app;

        public string Url => ConfigurationManager.AppSettings["WebApiUrl"] ?? "http://127.0.0.1:5080";

        protected abstract void ConfigureServices(IServiceCollection service);
        protected abstract void Configure(IApplicationBuilder app);

        protected override void OnStart()
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(Url);
            builder.Logging.ClearProviders();
            ConfigureServices(builder.Services);
            builder.Services.AddMvc().AddNewtonsoftJson().AddApplicationPart(GetType().Assembly);
            builder.Services.Configure<MvcOptions>(options => options.EnableEndpointRouting = false);
            app = builder.Build();
            Configure(app);
            app.StartAsync().GetAwaiter().GetResult();
        }

        protected override void OnStop() => app?.StopAsync().GetAwaiter().GetResult();
    }
}

namespace VCLib.WebApi
{
    /// <summary>Plain stand-in of the platform's sign-in scheme: it signs nobody in and forbids nothing.</summary>
    public class AuthenticationHandler : IAuthenticationHandler
    {
        HttpContext context;
        public Task InitializeAsync(AuthenticationScheme scheme, HttpContext context) { this.context = context; return Task.CompletedTask; }
        public Task<AuthenticateResult> AuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());
        public Task ChallengeAsync(AuthenticationProperties properties) { context.Response.StatusCode = 401; return Task.CompletedTask; }
        public Task ForbidAsync(AuthenticationProperties properties) { context.Response.StatusCode = 403; return Task.CompletedTask; }
    }
}

namespace VCLib.WebApi.API.Common
{
    /// <summary>Answers an unhandled error with status 500 and its messages as text.</summary>
    public class ExceptionMiddleware
    {
        readonly RequestDelegate next;
        public ExceptionMiddleware(RequestDelegate next) { this.next = next; }

        public async Task Invoke(HttpContext context)
        {
            try { await next(context); }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                var text = ex.Message;
                for (var inner = ex.InnerException; inner != null; inner = inner.InnerException) text += " " + inner.Message;
                await context.Response.WriteAsync(text);
            }
        }
    }

    public static class OptionsExtensions
    {
        /// <summary>Answers OPTIONS requests with 200 and no body.</summary>
        public static IApplicationBuilder UseOptions(this IApplicationBuilder app) => app.Use(async (context, next) =>
        {
            if (HttpMethods.IsOptions(context.Request.Method)) context.Response.StatusCode = 200;
            else await next();
        });
    }
}

namespace VCLib.WebApi.API.Controllers
{
    public abstract class BaseApiController : ControllerBase { }
}
