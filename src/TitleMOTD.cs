/*
 * When started or when Refresh is called, downloads text from url and shows the response body in
 * the attached TMP_Text.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class TitleMOTD : MonoBehaviour {
    public string url = "http://www.motd-host.example";
    TMP_Text text;

    void Start() {
        text = GetComponent<TMP_Text>();
        Refresh();
    }

    public void Refresh() {
        StartCoroutine(doRefresh());
    }

    IEnumerator doRefresh() {
        WWW www = new WWW(url);
        yield return www;
        text.text = www.text;
    }
}
