/*
 * Registers the email service with Umbraco's dependency container during startup composition.
 */
using Microsoft.Extensions.DependencyInjection;

using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

using DormeTix.Email.Services;

namespace DormeTix.Email.Composers;

public class DormeTixEmailComposer : IComposer
{
    public void Compose(IUmbracoBuilder builder)
    {
        // Transient, so each resolution builds a new instance that binds configuration again.
        builder.Services.AddTransient<IDormeTixEmailService, DormeTixEmailService>();
    }
}
