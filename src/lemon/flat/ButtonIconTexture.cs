/*
 * Builds a button icon whose first symbol is a texture and whose second shows the keyboard key.
 * GenerateGameObject creates the object with mesh components and runs Init. Init runs the base
 * setup with no content object, then adds the texture symbol, kept in the public symbol field, and
 * the key symbol. Fading and the offset and scale properties all act on whichever symbol
 * currentSymbolIndex selects.
 */
using UnityEngine;
using Rewired;

namespace lemon.flat {
    public class ButtonIconTexture : ButtonIcon {
        public Symbol symbol;
        TextMesh m_text;
        GameObject m_quadObject;

        // CACHED INTERPOLATIONS
        ColorAlphaMaterialInterpolation m_appearIcon;
        ColorAlphaMaterialInterpolation m_disappearIcon;
        ColorAlphaMaterialInterpolation m_disappearIconQuick;
        SetMaterialRGBColorAction m_resetTextureColor;

        ColorMaterialInterpolation m_colorTextureReactIn;
        ColorMaterialInterpolation m_colorTextureReactOut;


        ScaleInterpolation m_pressIn;
        ScaleInterpolation m_pressOut;
        SetScaleAction m_initialScaleSet;



        public Vector3 textureOffset {
            get { return m_symbols[currentSymbolIndex].symbolOffset; }
            set { m_symbols[currentSymbolIndex].symbolOffset = value; }
        }
        public Vector3 textureScale {
            get { return m_symbols[currentSymbolIndex].symbolScale; }
            set { m_symbols[currentSymbolIndex].symbolScale = value; }
        }
      
        public static ButtonIconTexture GenerateGameObject( Texture2D texture, string buttonCode, string keyLetter, Player rewiredPlayer) {
            var newGameObject = new GameObject();

            // remove collider for button
            GameObject.Destroy(newGameObject.GetComponent<Collider>());

            // add mesh components ( nedded for obtaining mesh width and height )
            newGameObject.AddComponent<MeshFilter>();
            newGameObject.AddComponent<MeshRenderer>();


            var buttonIcon = newGameObject.AddComponent<ButtonIconTexture>();

            buttonIcon.Init( texture, buttonCode, keyLetter, rewiredPlayer);

            return buttonIcon;
        }



        public void Init( Texture2D texture, string buttonCode, string keyLetter, Player rewiredPlayer) {
            // With a null content object, content fading comes from the symbols' own actions
            // through GetContentFadeIn and GetContentFadeOut.
            Init(buttonCode, rewiredPlayer, null);



            symbol = AddTextureSymbol( texture );



            // keyLetter must not be null, since Equals is called on it; "__" means the space key.
            if (keyLetter.Equals("__"))
            {
                AddSymbol(KeyCode.Space);
            }
            else
            {
                // The key symbol uses the same 1.8 by 1.8 rounded, bordered square as the letter
                // icon.
                var keySymbol = AddTextSymbol(keyLetter);
                keySymbol.outCornersRadius = 0.3f;
                keySymbol.inCornersRadius = 0.3f;
                keySymbol.width = 1.8f;
                keySymbol.height = 1.8f;
                keySymbol.borderThickness = 0.12f;
            }



        }


        public override Action GetContentFadeIn()
        {
            // Returns the selected symbol's action, so the fade follows selection changes.
            return m_symbols[currentSymbolIndex].showAction;
        }
        public override Action GetContentFadeOut()
        {
            return m_symbols[currentSymbolIndex].hideAction;
        }

        private void UpdatePressIn(Vector3 scale)
        {
            // Keeps the release target and the initial scale setter on the same resting scale.
            m_pressOut.end = scale;
            m_initialScaleSet.scale = scale;
        }

    }
}
