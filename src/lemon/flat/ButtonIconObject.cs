/*
 * Wraps any LemonObject as a button icon. Init inserts a child node between this object and the
 * wrapped one, so press reactions scale the node while the object's own transform stays as given.
 * Fade in and fade out are delegated to the wrapped object's Show and Hide. The color-reaction
 * interpolations are created with placeholder colors, which UpdateColorReact and SetColor later
 * fill in.
 */
using UnityEngine;
using Rewired;

namespace lemon.flat
{
    public class ButtonIconObject : ButtonIcon   {

        GameObject m_transformNode;

        LemonObject m_object;

        // CACHED INTERPOLATIONS
        LemonObject.ColorObjectInterpolation m_disappearIconQuick;
        LemonObject.ColorObjectInterpolation m_colorTextReactIn;
        LemonObject.ColorObjectInterpolation m_colorTextReactOut;
        

        public Vector3 iconOffset
        {
            get { return m_object.transform.localPosition; }
            set { m_object.transform.localPosition = value; }
        }
        
        public static ButtonIconObject GenerateGameObject( LemonObject lemonObject, string buttonCode, Player rewiredPlayer )
        {
            var newGameObject = new GameObject();

            // remove collider for button
            GameObject.Destroy(newGameObject.GetComponent<Collider>());

            // add mesh components ( nedded for obtaining mesh width and height )
            newGameObject.AddComponent<MeshFilter>();
            newGameObject.AddComponent<MeshRenderer>();


            var buttonIcon = newGameObject.AddComponent<ButtonIconObject>();

            buttonIcon.Init( lemonObject, buttonCode, rewiredPlayer );

            return buttonIcon;


        }
        public void Init( LemonObject lemonObject, string buttonCode, Player rewiredPlayer )
        {

            // This intermediate node is owned by the icon; the press animation scales it, not the
            // wrapped object.
            m_transformNode = new GameObject("icon transform");
            m_transformNode.transform.parent = transform;

            m_object = lemonObject;
            m_object.transform.parent = m_transformNode.transform;
            // Assigning parent keeps the world position, so the local position is zeroed
            // afterwards to center the object on the node.
            m_object.transform.localPosition = Vector3.zero;
            // The object starts fully transparent, so it stays invisible until its show action
            // runs.
            m_object.color = new Color(0,0,0,0);

            Init( buttonCode, rewiredPlayer, m_object );

            m_disappearIconQuick = new LemonObject.ColorObjectInterpolation(m_object, Color.clear, 0.2f, Ease.InQuartic);
            m_disappearIconQuick.useCurrentValueAsStart = true;
            // The black endpoints are placeholders; UpdateColorReact sets the real start and end
            // colors.
            m_colorTextReactIn = new LemonObject.ColorObjectInterpolation(m_object, Color.black, Color.black, colorReactTime, Ease.InQuartic);
            m_colorTextReactIn.useCurrentValueAsStart = true;
            m_colorTextReactOut = new LemonObject.ColorObjectInterpolation(m_object, Color.black, new Color(0,0,0,0), colorReactTime, Ease.InQuartic);
            m_colorTextReactOut.useCurrentValueAsStart = true;

            SetShowHideActions(m_object.Show(), m_object.Hide());

            var iconNormalScale = Vector3.one;
            // A press shrinks the node to 90% over 0.2 s, and the release restores it to 1.
            var iconPressScale = iconNormalScale * 0.9f;

            AddPressReacionAction(new ScaleInterpolation(m_transformNode.transform, iconNormalScale, iconPressScale, 0.2f, Ease.OutSin),
                                  new ScaleInterpolation(m_transformNode.transform, iconPressScale, iconNormalScale, 0.2f, Ease.OutSin)  
                );

            m_colorReactIn.Add(m_colorTextReactIn);
            m_colorReactOut.Add(m_colorTextReactOut);


        }
        

        public override Action GetContentFadeIn()
        {
            return m_object.Show();
        }
        public override Action GetContentFadeOut()
        {
            return m_object.Hide();
        }
        
        public override void SetColor(Color color)
        {           
            base.SetColor(color);

            var finalColorQuick = new Color(color.r, color.g, color.b, 0);
            m_object.color = color;
            // The quick disappear fades from the new color to the same RGB at alpha 0, for example
            // from (1,0,0,1) to (1,0,0,0).
            m_disappearIconQuick.Set(color, finalColorQuick);
        }


        protected override void UpdateColorReact(Color reactColor)
        {
            base.UpdateColorReact(reactColor);


            var baseColor = m_baseColor;
            // Example: with a white base, a red react color and reactColorAlpha 0.5, the blend is
            // (1,0.5,0.5); the reaction in goes from base to that blend, and the reaction out goes
            // back.
            reactColor = Color.Lerp(baseColor, reactColor, reactColorAlpha);

            m_colorTextReactIn.Set(baseColor, reactColor);
            m_colorTextReactOut.Set(reactColor, baseColor);


        }


    }
}
