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

