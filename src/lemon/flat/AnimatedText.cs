/*
 * Splits a TextMesh's text into clones, one per non-space letter or one per word, laid left to
 * right from this object's position, and plays a staggered appear animation on them. Start reads
 * the text and calls Init, which builds the clones and parents them here. For each clone it queues
 * a fade with movement, a hinge rotation or a scale with movement, delayed by timeBetweenUnits
 * times the clone's index. It runs them together, then destroys the original TextMesh component so
 * only the clones remain.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lemon.flat
{
    public class AnimatedText : MonoBehaviour
    {

        public enum AnimationType
        {
            Fade,
            Hinge,
            Scale
        }
        public enum AnimationUnit
        {
            WordByWord,
            LetterByLetter
        }

        /// <summary>
        /// Default text, replaced in Start by the TextMesh's own text before Init reads it.
        /// </summary>
        string m_text = "Animated text";
        TextMesh m_myTextMesh;

        public AnimationUnit animationUnit;
        public AnimationType animationType;

        public Vector3 transitionMovement;
        public float transitionTimePerUnit;
        public float timeBetweenUnits;
        public Ease transitionEase;



        List<TextMesh> m_textMeshes;
        /// <summary>
        /// Width in world units left for a space, between letters or after each word.
        /// </summary>
        float m_spaceSeparation = 0.125f;

        ActionParallelList m_appearAction;

        void Start()
        {
            m_myTextMesh = GetComponent<TextMesh>();
            m_text = m_myTextMesh.text;

            Init();
        }

        /// <summary>
        /// Reads m_myTextMesh, which Start assigns and this method destroys at its end.
        /// </summary>
        public void Init()
        {
            m_textMeshes = new List<TextMesh>();
            
            switch (animationUnit)
            {
                case AnimationUnit.LetterByLetter:

                    Vector3 chargingPosition = transform.position;
                    for (int i = 0; i < m_text.Length;i++)
                    {
                        if(m_text[i] != ' ')
                        {
                            TextMesh characterTemp = InitTextMesh(string.Empty + m_text[i], chargingPosition);
                            m_textMeshes.Add(characterTemp);

                            // The next letter starts at this one's world-space rendered width,
                            // since each clone is anchored middle-left.
                            chargingPosition = chargingPosition + Vector3.right * characterTemp.GetComponent<Renderer>().bounds.size.x;
                        }
                        else
                        {
                            chargingPosition = chargingPosition + Vector3.right * m_spaceSeparation;
                        }
                    }

                    break;

                case AnimationUnit.WordByWord:

                    Vector3 chargingPositionWord = transform.position;

                    int lastIndex = 0;
                    bool done = false;


                    while (!done)
                    {
                        int tempIndex = lastIndex;
                        // Words are cut at each space, e.g. "Hi you": the space at 2 gives "Hi"
                        // and lastIndex 3, then no space follows, so "you" ends the loop; two
                        // spaces in a row give an empty word.
                        int newIndex = m_text.IndexOf(' ', tempIndex);
                        lastIndex = newIndex + 1;
                        string word = string.Empty; 
                        if(newIndex == -1)
                        {
                            word = m_text.Substring(tempIndex);
                            done = true;
                        }
                        else
                        {
                            word = m_text.Substring(tempIndex, newIndex - tempIndex);
                        }

                        TextMesh wordTemp = InitTextMesh(word, chargingPositionWord);
                        m_textMeshes.Add(wordTemp);
                        chargingPositionWord = chargingPositionWord + Vector3.right * (wordTemp.GetComponent<Renderer>().bounds.size.x + m_spaceSeparation);
                    }

                    break;

            }

            //Set Parent

            for (int i = 0; i < m_textMeshes.Count; i++)
            {
                // Parenting after layout keeps the clones' world positions, which the animations
                // below capture.
                m_textMeshes[i].transform.parent = transform;
            }

            //Init animation
            m_appearAction = new ActionParallelList();
            switch (animationType)
            {
                case AnimationType.Fade:
                    Color startColor = m_myTextMesh.color;

                    Color transparentColor = new Color(startColor.r, startColor.g, startColor.b, 0f);

                    for (int i = 0; i < m_textMeshes.Count; i++)
                    {
                        TextMeshColorInterpolation fadeIn = new TextMeshColorInterpolation(m_textMeshes[i], transparentColor, startColor, transitionTimePerUnit, transitionEase);
                        m_appearAction.Add(new DelayedAction(fadeIn, timeBetweenUnits * i));
                        // Each clone turns transparent at once, so it stays hidden until its
                        // delayed fade starts.
                        m_textMeshes[i].color = transparentColor;

                        Vector3 positionStart = m_textMeshes[i].transform.position;
                        Vector3 positionEnd = positionStart + transitionMovement;
                        PositionInterpolation moveTo = new PositionInterpolation(m_textMeshes[i].transform, positionEnd, positionStart, transitionTimePerUnit, transitionEase);
                        moveTo.useLocalValues = false;
                        m_appearAction.Add(new DelayedAction(moveTo, timeBetweenUnits * i));
                    }

                    break;
                case AnimationType.Hinge:

                    Quaternion hingeStartRotation = Quaternion.identity;

                    // This rotation points forward along transitionMovement; clones are set to it
                    // at once, and each interpolation runs between it and identity.
                    Quaternion hingeStartEnd = Quaternion.LookRotation(transitionMovement, Vector3.forward);

                    for (int i = 0; i < m_textMeshes.Count; i++)
                    {
                        RotationInterpolation hingeRotation = new RotationInterpolation(m_textMeshes[i].transform, hingeStartEnd, hingeStartRotation, transitionTimePerUnit, transitionEase);
                        m_appearAction.Add(new DelayedAction(hingeRotation, timeBetweenUnits * i));
                        m_textMeshes[i].transform.rotation = hingeStartEnd;
                    }

                    break;

                case AnimationType.Scale:

                    Vector3 scaleNormal = Vector3.one;
                    Vector3 scaleStart = Vector3.one * 0.001f;

                    for (int i = 0; i < m_textMeshes.Count; i++)
                    {
                        ScaleInterpolation scaleTemp = new ScaleInterpolation(m_textMeshes[i].transform, scaleStart, scaleNormal, transitionTimePerUnit, transitionEase);

                        m_appearAction.Add(new DelayedAction(scaleTemp, timeBetweenUnits * i));
                        // Clones shrink to 0.001 at once, so they are near-invisible until their
                        // delayed scale action starts.
                        m_textMeshes[i].transform.localScale = scaleStart;

                        Vector3 scaleMovemnentStart = m_textMeshes[i].transform.position;
                        Vector3 scaleMovementEnd = scaleMovemnentStart + transitionMovement;
                        PositionInterpolation scaleMoveTo = new PositionInterpolation(m_textMeshes[i].transform, scaleMovementEnd, scaleMovemnentStart, transitionTimePerUnit, transitionEase);
                        scaleMoveTo.useLocalValues = false;
                        m_appearAction.Add(new DelayedAction(scaleMoveTo, timeBetweenUnits * i));

                    }

                    break;
            }

            // Clone i starts after timeBetweenUnits times i, e.g. with 0.05 s the fifth clone
            // waits 0.2 s.
            m_appearAction.Execute();



            Destroy(m_myTextMesh);
        }

        /// <summary>
        /// Instantiating the component clones the original's whole GameObject at the given world
        /// position, so font, size and color carry over.
        /// </summary>
        TextMesh InitTextMesh(string newText, Vector3 position)
        {
            TextMesh result = Instantiate(m_myTextMesh, position, Quaternion.identity);
            Destroy(result.gameObject.GetComponent<AnimatedText>());//Has to be destroyed because this will reinit
            result.text = newText;
            // Middle-left anchoring makes the given position the left edge, which the layout loops
            // in Init rely on.
            result.anchor = TextAnchor.MiddleLeft;
            result.name = "AnimText(" + newText + ")";
            return result;
        }
    }
}
