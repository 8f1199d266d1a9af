/*
 * Nudges the Scrollbar on the same object by a given amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarHolder : MonoBehaviour {
  Scrollbar _scrollbar;

  void Start () {
    _scrollbar = GetComponent<Scrollbar>();
  }

  public void Up (float value) {
    _scrollbar.value += value;
  }
}
