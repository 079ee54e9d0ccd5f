using System.Threading.Tasks;

namespace TorbeRen.Interfaces
{
    /// <summary>
    /// Platform file sharing: where reports are written and a picker that offers a PDF to the
    /// user's apps.
    /// </summary>
    public interface IShare
    {
        string PdfDirectory { get; }

        Task OpenPdfInPickerAsync(string filePath);
    }
}
