using LitJson;

namespace QuanoNix.Model {

  /// <summary>
  /// A QR Code that is related with the same target's image on 2D marker scenes to make it easier the object recognition.
  /// </summary>
  public class QRScene {
    
    /// <summary>
    /// Unique qr code identifier.
    /// </summary>
    /// <value>Returns QR Code's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// QR Code random code randomly generated when QR Code is requested from our back end (read only).
    /// </summary>
    /// <value>Returns QR Code's code.</value>
    [JsonAlias("code")]
    public string Code { get; private set; }
    /// <summary>
    /// Original QR Code file name.
    /// </summary>
    /// <value>Returns QR Code's original filename</value>
    [JsonAlias("filename")]
    public string FileName { get; private set; }
    /// <summary>
    /// QR Code image asset width.
    /// </summary>
    /// <value>Returns QR Code's asset width.</value>
    [JsonAlias("width")]
    public double Width { get; private set; }
    /// <summary>
    /// QR Code image asset height.
    /// </summary>
    /// <value>Returns QR Code's asset height.</value>
    [JsonAlias("height")]
    public double Height { get; private set; }
    /// <summary>
    /// QR Code creation date.
    /// </summary>
    /// <value>Returns Qr Code's creation date.</value>
    [JsonAlias("created")]
    public string Created { get; private set; }
  }
}
