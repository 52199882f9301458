// Stand-in for Paroxe PDF Renderer's Paroxe.PdfRenderer.PDFViewer and PDFDocument: LoadDocumentFromWeb fetches
// the file through UnityWebRequest; a reply that is a PDF (starts with "%PDF") raises OnDocumentLoaded (and
// OnCurrentPageChanged when the asked page differs from the shown one), anything else OnDocumentLoadFailed.
// Nothing is rendered.
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument
    {
        readonly byte[] bytes;

        internal PDFDocument(byte[] bytes) { this.bytes = bytes; }
    }

    public class PDFViewer : MonoBehaviour
    {
        public enum PageFittingType
        {
            ViewerWidth,
        }

        public delegate void DocumentLoadedEventHandler(PDFViewer sender, PDFDocument document);
        public delegate void LoadFailedEventHandler(PDFViewer sender);
        public delegate void PageChangedEventHandler(PDFViewer sender, int oldPageIndex, int newPageIndex);

        public event DocumentLoadedEventHandler OnDocumentLoaded;
        public event LoadFailedEventHandler OnDocumentLoadFailed;
        public event PageChangedEventHandler OnCurrentPageChanged;

        public string FilePath { get; set; }
        public PageFittingType PageFitting { get; set; }

        PDFDocument document;
        int currentPage;

        public void LoadDocumentFromWeb(string url, int pageIndex = 0)
        {
            StartCoroutine(Download(url, pageIndex));
        }

        IEnumerator Download(string url, int pageIndex)
        {
            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                yield return www.SendWebRequest();
                byte[] body = www.result == UnityWebRequest.Result.Success ? www.downloadHandler.data : null;
                if (body == null || body.Length < 4 || Encoding.ASCII.GetString(body, 0, 4) != "%PDF")
                {
                    Debug.LogWarning("[PDFViewer] could not load " + url + ": " + (www.error ?? "not a PDF file"));
                    document = null;
                    OnDocumentLoadFailed?.Invoke(this);
                    yield break;
                }
                document = new PDFDocument(body);
                OnDocumentLoaded?.Invoke(this, document);
                if (pageIndex != currentPage)
                {
                    int old = currentPage;
                    currentPage = pageIndex;
                    OnCurrentPageChanged?.Invoke(this, old, pageIndex);
                }
            }
        }
    }
}
