using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

public interface IPackageManagerService
{
    IEnumerable<ProdigiPackage> GetProdigiPackages(Func<ProdigiPackage, bool> filter);

    /// <summary>
    /// Tells whether the suite's application runs, bringing its window forward when asked.
    /// </summary>
    Task<bool> IsApplicationRunningAsync(string application, bool bringToForeground);
}
