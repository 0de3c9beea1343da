/*
 * Builds a button icon that shows a text letter for a controller button and, as a second symbol,
 * the matching keyboard key. GenerateGameObject creates the object with mesh components and runs
 * Init. Init first runs the base ButtonIcon setup and then adds the symbols in order, letter
 * first. letterOffset and letterScale edit whichever symbol currentSymbolIndex selects.
 */
using UnityEngine;
using Rewired;

namespace lemon.flat
{
    public class ButtonIconLetter : ButtonIcon
    {

        Symbol m_symbol;
        TextMesh m_text;
        
       
        
        

        // CACHED INTERPOLATIONS
        TextMeshColorInterpolation m_appearIcon;
        TextMeshColorInterpolation m_disappearIcon;
        TextMeshColorInterpolation m_disappearIconQuick;
        TextMeshColorInterpolation m_colorTextReactIn;
        TextMeshColorInterpolation m_colorTextReactOut;


        /// <summary>
        /// Reads and writes the selected symbol, so the same call affects a different symbol once
        /// the selection changes.
        /// </summary>
        public Vector3 letterOffset
        {
            get { return m_symbols[currentSymbolIndex].symbolOffset; }
            set { m_symbols[currentSymbolIndex].symbolOffset = value; }
        }
        public Vector3 letterScale
        {
            get { return m_symbols[currentSymbolIndex].symbolScale; }
            set { m_symbols[currentSymbolIndex].symbolScale = value; }
        }
        
        public static ButtonIconLetter GenerateGameObject( string buttonLetter, string buttonCode, string keyLetter, Player rewiredPlayer )
        {
            var newGameObject = new GameObject();

            // remove collider for button
            GameObject.Destroy(newGameObject.GetComponent<Collider>());

            // add mesh components ( nedded for obtaining mesh width and height )
            newGameObject.AddComponent<MeshFilter>();
            newGameObject.AddComponent<MeshRenderer>();


            var buttonIcon = newGameObject.AddComponent<ButtonIconLetter>();

            // The argument order differs from this factory's own parameters: Init takes keyLetter
            // before buttonCode.
            buttonIcon.Init( buttonLetter, keyLetter, buttonCode, rewiredPlayer );

            return buttonIcon;
        }



        public void Init( string buttonLetter, string keyLetter, string buttonCode, Player rewiredPlayer)
        {
            Init(buttonCode, rewiredPlayer);

            
            

            AddTextSymbol(buttonLetter);


            // keyLetter must not be null, since Equals is called on it; "__" selects the space-key
            // symbol instead of a text key.
            if (keyLetter.Equals("__"))
            {
                AddSymbol(KeyCode.Space);
            }
            else
            {
                // Key letters get a bordered 1.8 by 1.8 rounded square with a 0.3 corner radius
                // and a 0.12 border.
                var keySymbol = AddTextSymbol(keyLetter);
                keySymbol.outCornersRadius = 0.3f;
                keySymbol.inCornersRadius = 0.3f;
                keySymbol.width = 1.8f;
                keySymbol.height = 1.8f;
                keySymbol.borderThickness = 0.12f;
                ApplyBorderSettings();

                // submit key symbol scale setting
                if (keyLetter == "Esc")
                {

                    // The three-letter "Esc" label gets a smaller text scale (0.05) than single
                    // characters (0.08).
                    keySymbol.symbolScale = Vector3.one * 0.05f;

                }else
                {
                    keySymbol.symbolScale = Vector3.one * 0.08f;
                }
            }

        }

        
        protected override void UpdateColorReact( Color reactColor )
        {
            base.UpdateColorReact(reactColor);
            var baseColor = m_baseColor;
            reactColor = Color.Lerp(baseColor, reactColor, reactColorAlpha);

        }
    }
}
