/*
 * Shows action points as a row of child Images, each set to one of four sprites: available, empty,
 * blocked or previewed. SetPoint records the current and maximum points and repaints the whole
 * row. PreviewUsePoint and CancelPreview then touch only the first currentPoint slots, so SetPoint
 * must have run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// 行動力狀態列
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(LayoutGroup))]
    public class WgActionPointBar : UIWidget
    {
        [SerializeField]
        private int maxActionPoint;
        [SerializeField]
        private Sprite spriteEmpty = null;
        [SerializeField]
        private Sprite spriteBlock = null;
        [SerializeField]
        private Sprite spriteNormal = null;
        [SerializeField]
        private Sprite spritePreview = null;

        private Image[] imageActionPointList = null;

        private int maxPoint = 0;
        private int currentPoint = 0;
        private int previewPoint = 0;
        protected override void Awake()
        {
            base.Awake();
            
            // GetComponentsInChildren also returns an Image on this object itself, and its
            // hierarchy order is the order in which the slots fill.
            imageActionPointList = GetComponentsInChildren<Image>();
        }
        public void SetPoint(int point,int maxPoint) {

            // The three loops share x: slots below point are normal, slots up to maxPoint are
            // empty and the rest are blocked, each capped at the image count. With five images,
            // point 2 and maxPoint 4, the row reads normal, normal, empty, empty, blocked.
            int x = 0;
            for (; x < Mathf.Min(point, imageActionPointList.Length); x++)
            {
                imageActionPointList[x].sprite = spriteNormal;
            }
            for (; x < Mathf.Min(maxPoint, imageActionPointList.Length); x++) {
                imageActionPointList[x].sprite = spriteEmpty;
            }
            for (; x < imageActionPointList.Length; x++) {
                imageActionPointList[x].sprite = spriteBlock;
            }
            //設定最大點數及最大格數

            this.currentPoint = point;
            this.maxPoint = maxPoint;
        }
        //行動力預覽
        public void PreviewUsePoint(int point)
        {
            if (point < 0) return;
            
            // A preview larger than the points available is capped at currentPoint.
            if(point > this.currentPoint)
                point = this.currentPoint;

            this.previewPoint = point;

            if (this.imageActionPointList.Length < this.currentPoint)
            {
                Logger.LogError("有錯誤  PreviewUsePoint  Length"+ this.imageActionPointList.Length+" currentPoint  "+ this.currentPoint);
                this.currentPoint = this.imageActionPointList.Length - 1;
            }
            for (int i = 0; i < this.currentPoint; i++)
            {
                if (imageActionPointList[i].sprite != spriteNormal)
                    imageActionPointList[i].sprite = spriteNormal;
            }
            
            // The last point slots of the available run switch to preview. With currentPoint 4 and
            // point 3, slot 0 stays normal and slots 1 to 3 show preview.
            for (int i = Mathf.Max(0, this.currentPoint - point); i < this.currentPoint; i++)
            {
                imageActionPointList[i].sprite = spritePreview;
            }
        }
        //取消行動力射圖
        public void CancelPreview()
        {
            // Restores only the available slots, since a preview never changes empty or blocked
            // ones.
            for (int i = 0; i < this.currentPoint; i++)
            {
                imageActionPointList[i].sprite = spriteNormal;
            }
            this.previewPoint = 0;
        }

       
    } 
}
