global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.Threading.Tasks;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Web;
global using Microsoft.AspNetCore.Authorization;
global using Microsoft.Extensions.Http;
global using System.Net.Http.Json;
global using Radzen;
global using Radzen.Blazor;
global using MelnoLia.AMS.Interfaces;
global using MelnoLia.AMS.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Http;
using System.Net.Http.Json;
using Radzen;
using Radzen.Blazor;
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Services;
namespace MelnoLia.Marketplace.Trader
{
    /// <summary>
    /// Holds the namespace imports for the Razor components; the global usings above apply to every
    /// file in this project.
    /// </summary>
    public class _Imports
    {
        /// <summary>
        /// Empty method with no effect.
        /// </summary>
        protected void Execute()
        {
        }
    }
}
