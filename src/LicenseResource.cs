using Resto.Front.Api.KeniaFiscalService;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;

[assembly: PluginLicenseModuleId(21016318)]
