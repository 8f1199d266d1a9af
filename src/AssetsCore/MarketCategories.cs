/*
 * Builds a scrollable grid of marketplace banners grouped under category headers once Marketplace
 * has loaded. Start waits for loading by polling, then UpdateApps lays out the categories top to
 * bottom under _root. A single running offset holds the height used so far. That offset places
 * each header and banner row, and at the end it becomes the scroll area's content length. Long
 * banner titles are trimmed with an ellipsis.
 */
using System;
using System.Collections;
using UnityEngine;

namespace AssetsCore
{
    public class MarketCategories : MonoBehaviour
    {
        #region Fields (7) 

        [SerializeField]
        private GameObject _bannerPrefab;
        [SerializeField]
        private GameObject _categoryPrefab;
        [SerializeField]
        protected GameObject _root;
        [SerializeField]
        protected tk2dUIScrollableArea _scrollArea;
        [SerializeField]
        protected float _spacing = 0.1f;
        [SerializeField]
        protected float _categorySpacing = 0.1f;
        [SerializeField]
        protected float _txSize = 1.5f;

        #endregion Fields 

        #region Methods (4) 

        // Private Methods (3) 

        private void Start()
        {
            // With no root assigned, headers and banners become children of this object.
            if (_root == null)
            {
                _root = gameObject;
            }

            StartCoroutine(Load());
        }

        IEnumerator Load()
        {
            while (!Marketplace.IsLoad)
            {
                yield return new WaitForSeconds(0.1f);
            }

            UpdateApps();
        }

        // Protected Methods (1) 

        protected virtual void UpdateApps()
        {
            var camera = Camera.main.GetComponent<tk2dCamera>();
            // Columns that fit the screen width, rounded to the nearest whole number. For example,
            // width 10 with _txSize 1.5 and _spacing 0.1 gives 10 / 1.7 ≈ 5.88, which rounds to 6.
            int bannersInCategory = Mathf.RoundToInt(camera.ScreenExtents.width / (_txSize + _spacing*2));

            float offset = 0;
            foreach (var category in Marketplace.Categories)
            {
                // Only categories whose Id contains "general" or "other" are shown; all others are
                // skipped.
                if (!category.Id.Contains("general") && !category.Id.Contains("other"))
                {
                    continue;
                }
                var go = Instantiate(_categoryPrefab);
                go.GetComponentInChildren<TextMesh>().text = Marketplace.Title(category);
                go.transform.parent = _root.transform;
                // Centres the header half its height below the current offset, so its top edge
                // sits at the offset.
                go.transform.localPosition = new Vector3(0f, -(offset + go.GetComponent<Renderer>().bounds.extents.y), 0f);
                offset += go.GetComponent<Renderer>().bounds.size.y;
                offset += _categorySpacing / 2;

                var banners = category.Banners;
                for (int i = 0; i < banners.Count; i++)
                {
                    var banner = banners[i];
                    var texture = Marketplace.Texture(banner);
                    var appGO = Instantiate(_bannerPrefab);
                    var textMesh = appGO.GetComponentInChildren<TextMesh>();
                    textMesh.text = Marketplace.Title(banner);
                    // Moves the caption below the icon: half the icon size plus half the caption
                    // height under the banner centre.
                    textMesh.transform.localPosition = Vector3.zero - new Vector3(0f, textMesh.GetComponent<Renderer>().bounds.extents.y + _txSize/2, 0f);
                    appGO.name = "Banner_" + category.Id + "_" + banner.Id;
                    appGO.transform.parent = _root.transform;
                    var boxCollider = appGO.GetComponent<BoxCollider>();
                    boxCollider.size = new Vector3(_txSize, _txSize, 1f);
                    MeshUtil.SetTexture(appGO, texture, boxCollider.bounds.extents);

                    var textMargin = 0.3f;
                    if (textMesh.GetComponent<Renderer>().bounds.size.x > boxCollider.bounds.size.x)
                    {
                        CutText(textMesh, boxCollider.bounds.size.x - textMargin);
                    }
                    appGO.GetComponent<BannerControl>().Set(banner);
                    
                    // With 6 per line, i = 7 gives row 1, column 1.
                    int row = i / bannersInCategory;
                    int column = i - bannersInCategory * row;

                    // Within column 0 the inner check is true only for rows after the first. Each
                    // new row is pushed down by one caption height, and that extra height stays in
                    // the offset for later categories.
                    if (column == 0)
                    {
                        if (row != 0 || column != 0)
                        {
                            offset += textMesh.GetComponent<Renderer>().bounds.size.y;
                        }
                    }
                    
                    // For example, column 2 with _txSize 1.5 and _spacing 0.1 gives x = 0.75 + 0.1
                    // + 3.2 = 4.05.
                    var destX = _txSize/2 + _spacing + column * (_txSize + _spacing);
                    // Each row adds the icon size plus 0.1 of gap below the first row, and the
                    // current offset is then subtracted.
                    var destY = -1*_txSize/2 - row * _txSize - 0.1f - row * 0.1f;

                    destY -= offset;
                    appGO.transform.localPosition = new Vector3(destX, destY, 0f);
                }

                // Rows in this category, rounded up. For example, 7 banners at 6 per row give 2
                // rows, so the offset grows by 2 × 1.6 + 0.1 = 3.3.
                int lines = (int) Math.Ceiling((float) banners.Count/bannersInCategory);
                offset += (_txSize + _spacing)*lines + _spacing;
            }

            // The scroll range equals the total height laid out.
            _scrollArea.ContentLength = offset;
        }

        private void CutText(TextMesh textMesh, float bannerSize)
        {
            while (textMesh.GetComponent<Renderer>().bounds.size.x > bannerSize)
            {
                textMesh.text = textMesh.text.Remove(textMesh.text.Length - 1, 1);
            }
            for (int i = 0; i < 3; i++)
            {
                textMesh.text = textMesh.text.Insert(textMesh.text.Length, ".");
            }
        }
        #endregion Methods 
    }
}
