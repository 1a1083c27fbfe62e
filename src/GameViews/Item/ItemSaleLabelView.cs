/*
 * Sale label that, once marked for destruction, keeps itself on top of its siblings and destroys
 * itself when its animator's base layer reaches the Hidden state.
 */
using UnityEngine;
using TMPro;

namespace GameViews.Item
{
    public class ItemSaleLabelView : ItemLabelView
    {
        public TMP_Text saleText;

        public bool markedForDestroy;

        protected override void Awake()
        {
            base.Awake();
        }

        void Update()
        {
            if (markedForDestroy)
            {
                transform.SetAsLastSibling();

                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
