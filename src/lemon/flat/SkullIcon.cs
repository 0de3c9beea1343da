/*
 * Assembles a skull icon from a square head, a Quadrilateral turned 45 degrees, and a small
 * CrossIcon placed below it. Init positions both parts and then calls InitAnimations. Show scales
 * the head up from zero and starts the cross's own show 0.1 s later. Hide runs the inverse head
 * scale and the cross's hide. GenerateGameObject calls Init.
 */
using lemon.flat;
using System;
using UnityEngine;

namespace lemon.flat
{
    public class SkullIcon : LemonObject
    {
        Quadrilateral m_squareHead;

        CrossIcon m_cross;

        public float startAnimationTime = 0.3f;
        public float exitAnimationTime = 0.4f;

        public float scaleSize = 0.36f;
        public float croosWidth = 0.6f;
        public float crossLenght = 8f;

        public SkullIcon()
        {

        }
        public new static SkullIcon GenerateGameObject()
        {
            var gObj = new GameObject();
            UnityEngine.Object.Destroy(gObj.GetComponent<Collider>());

            gObj.AddComponent<MeshFilter>();
            gObj.AddComponent<MeshRenderer>();


            var skull = gObj.AddComponent<SkullIcon>();
            skull.Init();
            return skull;
        }

        public void Init()
        {
            name = "Skull Icon";

            m_squareHead = Quadrilateral.GenerateGameObject();
            m_squareHead.name = "Square Head";
            m_squareHead.transform.parent = transform;
            m_squareHead.transform.localPosition = Vector3.up*0.15f;
            // The head starts at zero scale. Because the show action uses the current value as its
            // start, it grows from 0 to scaleSize 0.36.
            m_squareHead.transform.localScale = Vector3.zero;
            m_squareHead.transform.Rotate(Vector3.forward * 45);


            // The cross is 0.6 long and 0.05 wide, with bars at ±60 degrees, placed 0.3 below the
            // center while the head sits 0.15 above it.
            m_cross = CrossIcon.GenerateObject(0.6f,0.05f,60);
            m_cross.name = "Cross";
            m_cross.transform.parent = transform;
            m_cross.transform.localPosition = Vector3.down * 0.3f;

            InitAnimations();
        }
        public void InitAnimations()
        {


            var initBackground = new ScaleInterpolation(m_squareHead.transform, scaleSize, 0.3f, Ease.OutSin);
            initBackground.useCurrentValueAsStart = true;
            m_show.Add(initBackground);
            // The actions returned by the cross's Show and Hide are nested into this icon's lists,
            // so the cross animates as part of the skull.
            m_show.Add(new DelayedAction(m_cross.Show(), 0.1f));
            // The hide list reuses the head's show action in inverse form.
            m_hide.Add(initBackground.GenerateInverse());
            m_hide.Add(m_cross.Hide());
            
        }

        public void SetPosition2D(float x, float y)
        {
            transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 2f));
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);
            // Color is passed to the head and the cross through their color members, because they
            // are separate objects.
            m_squareHead.color = color;
            m_cross.color = color;
        }


    }
}
