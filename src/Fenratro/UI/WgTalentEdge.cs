/*
 * Tree edge whose open state swaps both the line image, through the base SetImage with openImage
 * or image, and the arrow sprite between two serialized sprites.
 */
using UnityEngine;

namespace Fenratro.UI
{
    public class WgTalentEdge : WgTreeEdge
    {
        [SerializeField]
        private Sprite NormalArrow;
        [SerializeField]
        private Sprite OpenedArrow;

        public override void ChangeOpen(bool isOpen)
        {
            if (isOpen)
            {
                SetImage(openImage);
                arrow.sprite = OpenedArrow;
            }
            else
            {
                SetImage(image);
                arrow.sprite = NormalArrow;
            }
        }
    }
}
