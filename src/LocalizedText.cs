/*
 * Fills the Text component on the same object with the localized string for a key and file,
 * refreshing on enable, whenever the key or file changes, and on UpdateText. It also runs in edit
 * mode, so the text updates in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour {

	[SerializeField]
	private string m_StringKey = string.Empty;

	[SerializeField]
	private string m_StringFile = string.Empty;

	public bool addTVSuffix = false;

	protected LocalizedText() {
	}

	/// <summary>
	/// Gets or sets the string key.
	/// </summary>
	/// <value>The string key.</value>
	public string stringKey {
		get { return m_StringKey; }
		set {
			if (m_StringKey != value) {
				m_StringKey = value;
				_UpdateString ();
			}
		}
	}

	/// <summary>
	/// Gets or sets the string file.
	/// </summary>
	/// <value>The string file.</value>
	public string stringFile {
		get { return m_StringFile; }
		set { 
			if (m_StringFile != value) {
				m_StringFile = value;
				_UpdateString();
			}
		}		
	}


	private void _UpdateString()
	{
		// The suffix is added to the stored key itself, and the EndsWith check keeps it from being
		// added twice.
		if(addTVSuffix && BundleVersionBindings.IsDeviceTV && !m_StringKey.EndsWith("_TV"))
			m_StringKey += "_TV";


		// With false a missing entry returns null, which is then replaced by the key, so an
		// unknown key is shown as its own text.
		string res = Localize.getLocalizedString (m_StringFile, m_StringKey, false);
		if (res == null) {
			res = m_StringKey;
		}
		GetComponent <Text>().text = res;
	}

	private void OnEnable()
	{
		_UpdateString ();
	}

	public void UpdateText()
	{
		_UpdateString ();
	}
}
