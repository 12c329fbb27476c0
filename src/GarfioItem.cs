/*
 * Turns the alternate-use button into hook actions for four held items, and also positions and
 * hides them. OnAltHeld only records that the button is down. ExtraLateUpdate turns that into a
 * press edge and places the item in hand, or hung from its attachable component through
 * reflection. It then either throws at once through Plugin.Instancia.PulsarUsar or, when
 * Plugin.CargaLanzamiento() is true, charges while held and throws with LanzarConFuerza on
 * release. Charge progress is mirrored into Plugin.CargaMira, which is -1 when idle.
 */
using UnityEngine;

namespace GarfioMod
{
    /// <summary>Base de los cuatro garfios.</summary>
    [DefaultExecutionOrder(1000)]
    public abstract class GarfioItem : ShipItem
    {
        /// <summary>
        /// Each subclass returns its own settings block from Plugin; when this is null,
        /// ExtraLateUpdate still tracks the button but does nothing else.
        /// </summary>
        public abstract Arma Datos { get; }

        /// <summary>
        /// Set by OnAltHeld and cleared by every ExtraLateUpdate, so it reflects only the current
        /// frame.
        /// </summary>
        private bool pulsadoEsteFotograma;

        public bool Cargando => cargando;
        private bool pulsadoAntes;
        private bool cargando;
        private float carga;
        private Renderer[] dibujos;
        /// <summary>
        /// Starts far in the past so the 0.1 s grace window is closed before any press.
        /// </summary>
        private float ultimoPulso = -10f;
        /// <summary>
        /// A press only acts after the button has been seen released; buying or cancelling a charge
        /// clears this, so the press already in progress is ignored.
        /// </summary>
        private bool botonLiberado = true;
        private Component colgable;

        /// <summary>Materiales originales mientras el garfio está escondido.</summary>
        private Material[][] originales;
        private static Material invisible;

        /// <summary>
        /// Also clears botonLiberado, so a button still held when the charge is dropped cannot
        /// start a new charge until it is released.
        /// </summary>
        public void CancelarCarga()
        {
            cargando = false;
            carga = 0f;
            Plugin.CargaMira = -1f;
            botonLiberado = false;
        }

        /// <summary>Al comprarlo, la pulsación en curso no cuenta hasta que se suelte el botón.</summary>
        public override void OnBuy()
        {
            botonLiberado = false;
        }

        /// <summary>Se llama mientras el botón alternativo está pulsado.</summary>
        public override void OnAltHeld()
        {
            pulsadoEsteFotograma = true;
            ultimoPulso = Time.unscaledTime;
        }

        public override void ExtraLateUpdate()
        {
            Arma a = Datos;
            // Pulsado en este fotograma o hace menos de 0,1 s.
            bool pulsado = pulsadoEsteFotograma || Time.unscaledTime - ultimoPulso < 0.1f;
            // Unscaled time keeps the grace window working while the game is paused or slowed;
            // clearing the flag means OnAltHeld must fire again to keep the button down.
            pulsadoEsteFotograma = false;
            // True only on the first frame of a press, which is what starts charges and immediate
            // uses.
            bool pulsoNuevo = pulsado && !pulsadoAntes;
            // Runs before the Datos check, so Plugin learns which item is in hand even without
            // configuration.
            if (held != null && sold) { Plugin.EnMano = this; Plugin.VistoEnMano = Time.time; }
            pulsadoAntes = pulsado;
            if (!pulsado)
            {
                botonLiberado = true;
            }
            if (a == null)
            {
                return;
            }

            // Posición y giro del item colgado, tomados de la configuración.
            if (Plugin.TipoAttachable != null && Plugin.PropPosColgado != null && Plugin.PropGiroColgado != null)
            {
                // Looked up once and cached; the values are written every frame, so configuration
                // changes apply live.
                if (colgable == null)
                {
                    colgable = GetComponent(Plugin.TipoAttachable);
                }
                if (colgable != null)
                {
                    Plugin.PropPosColgado.SetValue(colgable, new Vector3(a.ColgX.Value, a.ColgY.Value, a.ColgZ.Value), null);
                    Plugin.PropGiroColgado.SetValue(colgable, new Vector3(a.ColgRotX.Value, a.ColgRotY.Value, a.ColgRotZ.Value), null);
                }
            }

            // While charging, the item is drawn back by up to 0.25: with ManoDistancia 1.0, no
            // ManoZ and carga 0.5, the distance is 0.875.
            holdDistance = a.ManoDistancia.Value + (Plugin.ManoZ != null ? Plugin.ManoZ.Value : 0f) - (cargando ? 0.25f * carga : 0f);
            holdHeight = a.ManoAltura.Value + (Plugin.ManoY != null ? Plugin.ManoY.Value : 0f);

            if (held == null)
            {
                if (cargando)
                {
                    // Dropping the item mid-charge cancels it instead of throwing.
                    CancelarCarga();
                }
                return;
            }

            Vector3 giro = new Vector3(a.GiroX.Value, a.GiroY.Value, a.GiroZ.Value);
            if (giro.sqrMagnitude > 0.0001f)
            {
                transform.Rotate(giro, Space.Self);
            }

            // Desplaza el item a un lado según la derecha de la cámara.
            Camera cam = Camera.main;
            float lado = a.ManoLado.Value + (Plugin.ManoX != null ? Plugin.ManoX.Value : 0f);
            if (cam != null && Mathf.Abs(lado) > 0.001f)
            {
                // The offset follows the camera's right, so positive values move the item to the
                // viewer's right whatever the view direction.
                transform.position += cam.transform.right * lado;
            }

            if (Plugin.Instancia == null)
            {
                return;
            }
            if (cargando)
            {
                if (pulsado)
                {
                    // Charge grows with frame time and caps at 1, so a full charge takes one
                    // second of holding.
                    carga = Mathf.Min(1f, carga + Time.deltaTime);
                    Plugin.CargaMira = carga;
                }
                else
                {
                    cargando = false;
                    Plugin.CargaMira = -1f;
                    // With the threshold at 0.12, a release after less than about 0.12 s of
                    // holding throws nothing.
                    if (carga < 0.12f)
                    {
                        // Un toque corto es un clic, no una lanzada.
                        Plugin.Log.LogDebug("CARGA: toque corto (" + carga.ToString("F2") + "), no se lanza");
                    }
                    else
                    {
                        Plugin.Log.LogDebug("CARGA: lanzada con " + carga.ToString("F2"));
                        Plugin.Instancia.LanzarConFuerza(this, carga);
                    }
                }
            }
            else if (Plugin.CargaLanzamiento())
            {
                // Mientras se mantiene pulsado y el garfio está lanzado, la cuerda tira.
                Plugin.TirandoCuerda = pulsado && Plugin.Instancia.Volando();
                // Con el garfio sin lanzar, una pulsación nueva empieza a cargar; se lanza al soltar.
                if (pulsoNuevo && sold && botonLiberado && !Plugin.Instancia.Volando())
                {
                    // Only reached on a fresh press while the hook is not flying; the throw itself
                    // happens in the release branch above.
                    cargando = true;
                    carga = 0f;
                    Plugin.CargaMira = 0f;
                }
            }
            else if (pulsoNuevo && sold && botonLiberado)
            {
                // Without charge mode, a new press uses the hook immediately.
                Plugin.Instancia.PulsarUsar(this);
            }
        }

        /// <summary>Oculta o muestra el garfio cambiando sus materiales por uno invisible,
        /// sin desactivar los renderizados.</summary>
        public void Esconder(bool si)
        {
            if (dibujos == null)
            {
                // Renderers are gathered only on the first call; any added later are not hidden.
                dibujos = GetComponentsInChildren<Renderer>();
            }
            if (invisible == null)
            {
                // One fully transparent material shared by every hook instance.
                invisible = new Material(Shader.Find("Sprites/Default")) { color = new Color(0f, 0f, 0f, 0f) };
            }
            if (si)
            {
                // A non-null originales means the item is already hidden, so repeated calls keep
                // the true originals instead of saving the invisible ones.
                if (originales != null)
                {
                    return;
                }
                originales = new Material[dibujos.Length][];
                for (int i = 0; i < dibujos.Length; i++)
                {
                    if (dibujos[i] == null)
                    {
                        continue;
                    }
                    originales[i] = dibujos[i].sharedMaterials;
                    // Same slot count as the original, so every submesh gets the invisible
                    // material.
                    Material[] encubiertos = new Material[originales[i].Length];
                    for (int k = 0; k < encubiertos.Length; k++)
                    {
                        encubiertos[k] = invisible;
                    }
                    dibujos[i].sharedMaterials = encubiertos;
                }
            }
            else
            {
                if (originales == null)
                {
                    return;
                }
                for (int i = 0; i < dibujos.Length; i++)
                {
                    if (dibujos[i] != null && originales[i] != null)
                    {
                        dibujos[i].sharedMaterials = originales[i];
                    }
                }
                // Cleared so the next hide call saves the current materials again.
                originales = null;
            }
        }
    }
}
