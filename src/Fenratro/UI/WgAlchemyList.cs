/*
 * Exposes the content transform whose children the alchemy form counts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgAlchemyList : UIBlock
    {
        [SerializeField]
        private Transform content = null;

        public Transform GetContent { get { return content; } }
    }
}
