/*
 * Models one item of a bulleted list as a paragraph whose first word, taken from the first line at
 * construction, is kept apart as the bullet, together with an indent level. setBullet detaches the
 * previous bullet through removeBullet before storing the new one. setLevel moves the whole item
 * sideways by the parent list's indent size per level, and only while the item has a parent.
 * setConstants fixes the wrap limits from the current bounds. updateWrap reflows as soon as there
 * is one line, without the base class's lazy setup.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using com.evritra.rallazo.pil.model;
using System.Runtime.CompilerServices;

namespace com.evritra.rallazo.pil.nodes
{
	public class BulletItem : Paragraph
	{
		private static readonly string TAG = typeof(BulletedList).Name;
		
		private InkWord m_bullet;

		private int m_indentLevel;



		public BulletItem () : base()
		{
		}

		/// <summary>
		/// A non-null line list must hold at least one line, because lines[0] is read; the level is
		/// stored only on this path.
		/// </summary>
		public BulletItem (List<TextLine> lines, int level) : base(lines)
		{

            if (lines != null)
            {
                this.setBullet(lines[0].firstWord());
                this.m_indentLevel = level;
            }
		}


        #region public InkWord setBullet InkWord b
        /// <summary>
        /// Returns the bullet being replaced so the caller can reuse or discard it.
        /// </summary>
        public InkWord setBullet(InkWord b)
        {
            InkWord tmp = this.removeBullet();
            this.m_bullet = b;

            return tmp;
        }
        #endregion

        #region public InkWord getBullet
        public InkWord getBullet()
        {
            return this.m_bullet;
        }
        #endregion

		#region public InkWord removeBullet()
        /// <summary>
        /// The field keeps its value after removal, so getBullet still returns the detached word.
        /// </summary>
        public InkWord removeBullet()
        {   
            RemoveChild(this.m_bullet);
            return this.m_bullet;
        }
		#endregion

        #region public int getLevel()
        public int getLevel()
        {
            return this.m_indentLevel;
        }
		#endregion

        //v2.1.12.0
        #region public void setLevel int level
        public void setLevel(int level)
        {
            // Without a parent nothing changes, not even the stored level. Example: indent size
            // 40, going from level 1 to 3 gives an offset of 40 * 2 = 80 to the right.
            if(m_parent != null)
            {
                BulletedList bl = (BulletedList)m_parent;
                double indentSize = bl.getIndentSize();
               
                double offset = indentSize * (level - this.m_indentLevel);

                Offset(offset, 0);
                m_indentLevel = level;
            }
        }
		#endregion

		#region public double getBulletX()
        /// <summary>
        /// Midpoint of the gap between the bullet and the second word: bullet right 100 and next
        /// left 130 give 115. With only the bullet, the result is right plus a quarter of its width
        /// (100 + 20 * .25 = 105). With no lines the result is -1.
        /// </summary>
        public double getBulletX()
        {
            if(this.m_children.Count != 0)
            {
                TextLine tl = (TextLine)m_children[0];
                if(tl.getWords().Count > 1)
                {
                    return (this.m_bullet.GetBoundingRegion().getRight() + tl.getWords()[1].GetBoundingRegion().getLeft()) / 2;
                }
                return this.m_bullet.GetBoundingRegion().getRight() + (this.m_bullet.GetBoundingRegion().getWidth() * .25);
            }

            return -1;
        }
		#endregion

		//v2.1.4.0
		#region public void setConstants double lineSpacing,double wordSpacing,double rightLim
        public void setConstants(double lineSpacing,double wordSpacing,double rightLim)
        {
            this.m_lineSpacing = lineSpacing;
            this.m_wordSpacing = wordSpacing;

            this.m_leftLim = this.GetBoundingRegion().getLeft();//bullet is excluded
            this.m_rightLim = rightLim;
            this.m_width = this.m_rightLim - this.m_leftLim;
        }
		#endregion

		#region public override void updateWrap
        /// <summary>
        /// Wraps with a single line too, whereas Paragraph.updateWrap needs more than one line and
        /// skips the lazy constant setup.
        /// </summary>
        public override void updateWrap()
        {
            if(m_children.Count > 0)
            {
                base.updateWrapImp();
            }
        }
		#endregion


		#region protected override String printContents int level
        protected override String printContents(int level) 
		{
			return Node.indent (level) + "BI[level=" + this.m_indentLevel + "]";
		} //end print
		#endregion


        protected override void calculateGuides()
        {
        }

	}
}
