/*
 * Builds a grid of buttons for other apps once the parents' data download has finished, and opens
 * the chosen app's store page after the math check completes. Each frame, Update waits for the
 * download and for non-null data, then removes apps that have no usable link for the current store
 * and calls UpdateApps. UpdateApps makes one button per remaining app, up to the cap. A button
 * press opens MathUnlocker and records the button as its Sender. When MathUnlocker.OnComplete
 * fires, DoViewApp reads the app index back from the button name, and ViewApp resolves that app's
 * link through GetUrl and opens it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AssetsCore {
    public class MoreGames : MonoBehaviour {
        [SerializeField]
        private GameObject _root;
        [SerializeField]
        private GameObject _title;
        [SerializeField]
        private GameObject _appButtonPrefab;
        [SerializeField]
        private int _max = 12;

        /// <summary>
        /// Turns true only once non-null data has been fetched, so the list is filtered and drawn a
        /// single time; while GetData returns null, Update tries again next frame.
        /// </summary>
        private bool _drawed;
        private ForParentsData _forParentsData;
        void OnEnable() {
            // Every enabled instance receives each MathUnlocker completion, so DoViewApp must
            // check that the sender belongs to this instance's root.
            MathUnlocker.OnComplete += DoViewApp;
        }
        void OnDisable() {
            MathUnlocker.OnComplete -= DoViewApp;
        }
        private void Update() {
            if (!ForParentsHelper.Instance.DownloadFinished) {
                return;
            }
            if (_drawed) {
                return;
            }
            _forParentsData = ForParentsHelper.GetData();
            _drawed = (_forParentsData != null);
            if (_drawed) {
                // The index only advances when the entry is kept, because RemoveAt shifts the next
                // entry into the current slot. With no recognised store, GetUrl leaves the empty
                // string in place, its length 0 is below 10, and every app is removed.
                for(int i = 0; i < _forParentsData.apps.Count;){
                    string url = string.Empty;
                    GetUrl(i, ref url);
                    if (url.Length < 10) {
                        //UNEXIST url!!!
                        _forParentsData.apps.RemoveAt(i);
                    }
                    else{
                        i++;
                    } 
                }
                UpdateApps();
            }
        }
        private void UpdateApps() {
            if (_forParentsData.apps.Count == 0) {
                return;
            }
            _title.SetActive(true);
            // Unparents old buttons before new ones are added, so names like appButton_0 are not
            // duplicated under the root.
            _root.transform.DetachChildren();
            if (_max < 1) _max = 12;
            // Button i matches apps[i] of the filtered list, which is the index DoViewApp later
            // parses from the name.
            for (int i = 0; i < Math.Min(_forParentsData.apps.Count, _max); i++) {
                ApplicationData app = _forParentsData.apps[i];

                Dictionary<string, object> decodedData = ForParentsHelper.DivideDimensionedPngToComponents(Convert.FromBase64String(app.image));
                // The boxed width and height must be exactly ushort for these unboxing casts.
                // LoadImage then resizes the texture to the decoded PNG's size.
                Texture2D texture = new Texture2D((ushort)decodedData["width"], (ushort)decodedData["height"]);
                texture.LoadImage((byte[])decodedData["png"]);

                GameObject button = Instantiate(_appButtonPrefab);
                button.GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

                button.name = "appButton_" + i;

                DelegateProxy proxy = button.GetComponent<DelegateProxy>();
                proxy.OnActivate += delegate {
                    // The null callback means nothing runs directly on success; the link is opened
                    // through the OnComplete subscription instead.
                    MathUnlocker.ShowGlobal(null);
                    MathUnlocker.Sender = button;
                };

                button.transform.SetParent(_root.transform);
                button.transform.localScale = Vector3.one;
            }
        }
        private void DoViewApp() {
            if (MathUnlocker.Sender == null || !(MathUnlocker.Sender as GameObject)) {
                return;
            }
            GameObject button = MathUnlocker.Sender as GameObject;
            // FindChild only looks at direct children by name, so buttons from another MoreGames
            // instance are ignored.
            if (_root.transform.FindChild(button.name) != null) {
                ViewApp(int.Parse(button.name.Replace("appButton_", string.Empty)));
            }
        }
        private void ViewApp(int index) {
            // The preset link stays only if the store is unrecognised, because GetUrl's default
            // branch logs an error and leaves it unchanged.
            string url = "http://moregames.example/";
            GetUrl(index, ref url);

            Application.OpenURL(url);
            EventTracker.Log("Open Application URL: " + url);
        }
        private void GetUrl(int index, ref string url) {
            ApplicationData app = _forParentsData.apps[index];
            string altUrl = app.playMarket;
            // Amazon and Samsung fall back to the Play Market link when their own link is shorter
            // than 10 characters; the other stores use their own link as is.
            switch (ForParentsHelper.Instance.Store) {
                case StoreType.iOS:
                    url = app.appStore;
                    break;
                case StoreType.Google:
                    url = app.playMarket;
                    break;
                case StoreType.Amazon:
                    url = app.amazon;
                    if (url.Length < 10) {
                        url = altUrl;
                    }
                    break;
                case StoreType.Samsung:
                    url = app.samsung;
                    if (url.Length < 10) {
                        url = altUrl;
                    }
                    break;
                case StoreType.WindowsPhone:
                    url = app.windowsphone;
                    break;
                case StoreType.Windows8:
                    url = app.windows8;
                    break;
                default:
                    Debug.LogError("UNCORRECT STORE!!!");
                    break;
            }
        }
    }
}
