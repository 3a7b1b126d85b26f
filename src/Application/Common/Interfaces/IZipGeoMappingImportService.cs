/*
 * Imports ZIP geo mappings for one fee schedule category from a file, and serves blank templates
 * for Medicare, MVA and WC.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Common.Interfaces;

public interface IZipGeoMappingImportService {
    Task<ZipGeoMappingImportResult> ImportAsync(ZipGeoFsCategory fsCategory, Stream fileStream, string fileName, CancellationToken cancellationToken = default);
    byte[] GetMedicareZipGeoTemplate();
    byte[] GetMVAZipGeoTemplate();
    byte[] GetWCZipGeoTemplate();
}
