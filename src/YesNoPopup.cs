/*
 * A two-button confirmation popup. Init stores a callback and wires each assigned button to it,
 * passing true for yes and false for no; the popup then destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class YesNoPopup : MonoBehaviour {

	[SerializeField]
	private Text title;

    [SerializeField]
	private Button yesButton;

    [SerializeField]
	private Button noButton;

    protected Action<bool> callback;


    public void Init(System.Action<bool> callback) {
		this.callback 	= callback;	

		if( yesButton != null )
			yesButton.onClick.AddListener( () => { Accept(); }  );

		if(noButton != null)
			noButton.onClick.AddListener( () => { Refuse(); } );
	}

	public void SetText(string text) {
		title.text =  text;
	}

	/// <summary>
	/// The callback runs before Destroy, so it still sees the popup object. Subclasses overriding
	/// this must keep both steps.
	/// </summary>
	protected virtual void Accept() {
		callback(true);
        Destroy(gameObject);

	}
	protected virtual void Refuse() {
		callback(false);
        Destroy(gameObject);
	}

}
