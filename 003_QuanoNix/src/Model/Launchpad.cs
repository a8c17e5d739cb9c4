using LitJson;

namespace QuanoNix.Model {
  
  /// <summary>
  /// Customizable web microsite where a user can take a picture of a target and see related content in a web browser (without having to use native app). This aims the user to download our native app in order to use all its features.
  /// </summary>
  public class Launchpad {

    /// <summary>
    /// Company name.
    /// </summary>
    /// <value>Returns company name.</value>
    [JsonAlias("company")]
    public string Company { get; private set; }
    /// <summary>
    /// Small text containing a short and simple description about the site.
    /// </summary>
    /// <value>Returns site's headline.</value>
    [JsonAlias("headline")]
    public string Headline { get; private set; }
    /// <summary>
    /// Full headline text that describes site's purpose.
    /// </summary>
    /// <value>Returns site's description.</value>
    [JsonAlias("description")]
    public string Description { get; private set; }
    /// <summary>
    /// Unique identifier for the launchpad site.
    /// </summary>
    /// <value>Returns launchpad's shareCode.</value>
    [JsonAlias("shareCode")]
    public string ShareCode { get; private set; }
    /// <summary>
    /// Launchpad language.
    /// </summary>
    /// <value>Returns launchpad's language.</value>
    [JsonAlias("language")]
    public string Language { get; private set; }
    /// <summary>
    /// Thumbnail image displayed at the bottom of the launchpad site. This thumbnail acts as a link to publish the website.
    /// </summary>
    /// <value>Returns banner's asset information.</value>
    [JsonAlias("banner")]
    public Asset Banner { get; private set; }
    /// <summary>
    /// Asset: Launchpad icon.
    /// </summary>
    /// <value>Returns launchpad's icon asset information.</value>
    [JsonAlias("logo")]
    public Asset Logo { get; private set; }
    /// <summary>
    /// Parent project oid (read only).
    /// </summary>
    /// <value>Returns parent project oid.</value>
    [JsonAlias("projectOid")]
    public string ProjectOid { get; private set; }
    /// <summary>
    /// Parent project type (read only).
    /// </summary>
    /// <value>Returns parent project type.</value>
    [JsonAlias("projectType")]
    public ProjectType ProjectType { get; private set; }
    /// <summary>
    /// Parent project (read only).
    /// </summary>
    /// <value>Returns parent project.</value>
    [JsonAlias("project")]
    public Project Project { get; private set; }
    /// <summary>
    /// ISO timestamp that tell us when this launchpad was created on Zenlator system.
    /// </summary>
    /// <value>Returns launchpad's creation date.</value>
    [JsonAlias("created")]
    public string Created { get; private set; }
    /// <summary>
    /// ISO timestamp that tell us when this launchpad was last updated on Zenlator system.
    /// </summary>
    /// <value>Returns launchpad's update date.</value>
    [JsonAlias("updated")]
    public string Updated { get; private set; }
  }
}
