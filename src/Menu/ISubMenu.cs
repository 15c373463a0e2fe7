/*
 * Declares the menu callback delegates, the corner alignment values and the contract for sub-menu
 * windows: activation, positioning against another sub-menu, screen hit tests, dragging, update
 * and draw.
 */
using Microsoft.Xna.Framework;

namespace VelroRa.Menu
{
	public delegate void Action();
	public delegate void IndexAction(int n);

    public enum ALIGN
    {
        BOTTOM_RIGHT = 0,
        BOTTOM_LEFT = 1,
        TOP_RIGHT = 2,
        TOP_LEFT = 3
    }

    internal interface ISubMenu
    {
        void Close();
        Rectangle GetWindowRect();
        void Activate(bool tf);
		void Align(ISubMenu attach);
		bool Contain(Vector2 screenPos);
        bool Drag(Vector2 pos, Vector2 vec);
        void Update(float dt);
        void Draw();
    }
}
