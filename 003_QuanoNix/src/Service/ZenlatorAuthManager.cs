using System;
using LitJson;
using QuanoNix.Model;
using QuanoNix.Util;
using UnityEngine;

namespace QuanoNix.Service
{
    /// <summary>
    /// Manages authentication with Zenlator Cloud and provides current token information.
    /// 
    /// This component should be added only once for each Unity scene and should be
    /// included as soon as possible to allow its proper initialization for the rest
    /// of libraries components.
    /// </summary>
    public class ZenlatorAuthManager : SingletonBehaviour<ZenlatorAuthManager>
    {
	    [SerializeField]
	    private string _token = TokenPlaceholder;

	    private const string TokenPlaceholder = "<PROJECT_TOKEN_HERE>";

	    /// <summary>
	    /// Unity event triggered when authentication status changes
	    /// </summary>
	    public EventSubscriptor<string> AuthSubscriptor { get; set; } = new EventSubscriptor<string>();
        
		/// <summary>
		/// Retrieves project token
		/// </summary>
		public string Token { get; private set; }
		
		/// <summary>
		/// Retrieves current user role
		/// </summary>
		public TokenRole Role => DecodeToken(Token)?.Role ?? TokenRole.Unknown;
		
		/// <summary>
		/// Indicates if user has been authenticated
		/// </summary>
		public bool IsUserAuthenticated => Token != null;
		
		/// <summary>
		/// Subscribers are notified on every call, including when the token is cleared to null or
		/// set to the same value again.
		/// </summary>
		public void SetToken(string token)
		{
			Token = token;
			AuthSubscriptor.Invoke(Token);
		}

	    /// <summary>
	    /// Initialize internal attributes
	    /// </summary>
	    protected override void Awake()
	    {
		    base.Awake();
		    // A blank, whitespace-only or still-placeholder serialized token becomes null, so
		    // IsUserAuthenticated stays false until SetToken is called with a real value.
		    SetToken(_token.Equals(TokenPlaceholder) || string.IsNullOrWhiteSpace(_token) ? null : _token);
		    // The licence check runs right after the token is set, so it sees whatever token Awake
		    // resolved, possibly null.
		    ZenlatorLicenseManager.Instance.CheckLicense((status) =>
		    {
			    Debug.Log($"License is {status}");
		    });
	    }

	    internal static TokenPayload DecodeToken(string token)
	    {
		    // Only the payload segment is read and mapped; the signature is not checked here, and
		    // a null token yields null, so Role falls back to Unknown.
		    return token != null ? JsonMapper.ToObject<TokenPayload>(Jose.JWT.Payload(token)) : null;
	    }
    }
}
