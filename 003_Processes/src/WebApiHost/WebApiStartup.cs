/*
 * Configures the ASP.NET Core web API host that the module registers as its WebApiHolder handler.
 * It adds services with a single authentication scheme and MVC controllers from the holder
 * library, then builds a request pipeline that puts exception handling ahead of MVC.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using VCLib.WebApi;
using VCLib.WebApi.API.Common;

namespace WebApiHost
{
    internal class WebApiStartup : VCLib.WebApi.Holders.WebApiHolder
    {
        protected override void ConfigureServices(IServiceCollection service)
        {
            service.AddHttpContextAccessor();
            // TryAdd keeps any accessor that is already registered instead of replacing it.
            service.TryAddSingleton<IActionContextAccessor, ActionContextAccessor>();
            service.AddAuthenticationCore(options =>
            {
                // One scheme is both the default authenticate and the default forbid scheme, so
                // both operations go through AuthenticationHandler.
                options.DefaultAuthenticateScheme = "VCLibPlaceholderScheme";
                options.DefaultForbidScheme = "VCLibPlaceholderScheme";
                options.AddScheme<AuthenticationHandler>("VCLibPlaceholderScheme", "VCLib Placeholder Scheme");
            }).AddMvc(options =>
            {
                options.AllowEmptyInputInBodyModelBinding = true;
            })
            .AddApplicationPart(typeof(VCLib.WebApi.Holders.WebApiHolder).Assembly)
            .SetCompatibilityVersion(CompatibilityVersion.Latest);
        }
        protected override void Configure(IApplicationBuilder app)
        {
            // Registered first, so it wraps everything added after it, including MVC.
            app.UseMiddleware<ExceptionMiddleware>();
            app.UseOptions();
            app.UseMvc();
        }
    }
}
