/*
 * Maps each file layout type to the helper that appends products to a file of that layout, keyed
 * by the layout's Name.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Helpers.AppendHelpers.Interfaces;
using System;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Helpers.AppendHelpers.Factories
{
    public sealed class AppendHelperFactory
    {
        private readonly Dictionary<string, IAppendHelper> _handlers;

        public AppendHelperFactory()
        {
            // One instance per layout is created here and handed out on every Get. Adding two
            // entries with the same Name would throw at construction.
            _handlers = new Dictionary<string, IAppendHelper>
            {
                { BestmixImportExportFileLayoutType.Csv.Name, new CsvAppendHelper() },
                { BestmixImportExportFileLayoutType.BestmixXML.Name, new XmlAppendHelper() },
                { BestmixImportExportFileLayoutType.Dat.Name, new DatAppendHelper() },
                { BestmixImportExportFileLayoutType.Ascii.Name, new AsciiAppendHelper() },
                { BestmixImportExportFileLayoutType.BestmixJSON.Name, new JsonAppendHelper() },
                { BestmixImportExportFileLayoutType.XF1.Name, new XF1AppendHelper() }
            };
        }

        public IAppendHelper Get(BestmixImportExportFileLayoutType layoutType)
        {
            // A layout outside these six entries throws NotSupportedException.
            if (!_handlers.TryGetValue(layoutType.Name, out var helper))
                throw new NotSupportedException($"No append handler for '{layoutType.Name}'.");
            return helper;
        }
    }
}
