using BepInEx.Configuration;
using UnityEngine;

namespace GarfioMod
{
    // Clase base para todas las armas. Cada arma es una subclase muy pequeña
    // que devuelve sus Datos.
    [DefaultExecutionOrder(1000)]
    public abstract class GarfioItem : ShipItem
    {
        // Estado para detectar el pulso corto del botón de usar.
        private bool pulsadoEsteFotograma;
        private bool pulsadoAntes;
        // Se libera cuando el botón pasa a estar suelto. Así un objeto recién
        // comprado no arranca con el botón ya pulsado y no llega a lanzar.
        private bool botonLiberado = true;

        // Los dibujos del modelo, capturados la primera vez.
        private Renderer[] dibujos;
        // El componente Attachable con el que el juego pega el modelo a su
        // sitio. Sus posiciones se toman de la configuración del arma.
        private Component colgable;
        // Se guardan los materiales de cada dibujo para poder reponerlos
        // después.
        private Material[][] originales;
        private static Material invisible;

        public abstract Arma Datos { get; }

        public override void OnBuy()
        {
            botonLiberado = false;
        }

        // El juego llama a esto cada fotograma mientras se mantiene pulsado el
        // botón de usar. Sólo se marca la pulsación; la acción se hace después
        // en ExtraLateUpdate.
        public override void OnAltHeld()
        {
            pulsadoEsteFotograma = true;
        }

        public override void ExtraLateUpdate()
        {
            Arma a = Datos;
            // The flag is cleared every frame, so it stays true only while OnAltHeld keeps being
            // called.
            bool mantenido = pulsadoEsteFotograma;
            pulsadoEsteFotograma = false;
            // This is true only on the first held frame after a frame without a press, so holding
            // the button launches once.
            bool disparo = mantenido && !pulsadoAntes;
            pulsadoAntes = mantenido;
            if (!mantenido) {
                // Without this, an item bought with the button already held could never launch
                // until the button is released.
                botonLiberado = true;   // se ha soltado: el próximo pulso cuenta
            }

            // Press tracking is updated before this return so it stays correct even while Datos is
            // null.
            if (a == null) {
                return;
            }

            // Los ajustes del Attachable se aplican también fuera de la mano.
            if (Plugin.TipoAttachable != null && Plugin.PropPosColgado != null && Plugin.PropGiroColgado != null) {
                if (colgable == null) {
                    // This is retried every frame until the component is found.
                    colgable = GetComponent(Plugin.TipoAttachable);
                }
                if (colgable != null) {
                    Plugin.PropPosColgado.SetValue(colgable,
                        new Vector3(a.ColgX.Value, a.ColgY.Value, a.ColgZ.Value), null);
                    Plugin.PropGiroColgado.SetValue(colgable,
                        new Vector3(a.ColgRotX.Value, a.ColgRotY.Value, a.ColgRotZ.Value), null);
                }
            }

            // Posición y orientación dentro de la mano.
            holdDistance = a.ManoDistancia.Value;
            holdHeight = a.ManoAltura.Value;
            // When the item is not in hand, only the hold distance and height are applied, and it
            // can never launch.
            if (held == null) {
                return;
            }

            Vector3 giro = new Vector3(a.GiroX.Value, a.GiroY.Value, a.GiroZ.Value);
            // This skips near-zero turns. A squared length of 0.0001 is a length of about 0.01
            // degrees.
            if (giro.sqrMagnitude > 0.0001f) {
                transform.Rotate(giro, Space.Self);
            }

            // Desplazamiento lateral respecto a la cámara.
            Camera cam = Camera.main;
            if (cam != null && Mathf.Abs(a.ManoLado.Value) > 0.001f) {
                transform.position += cam.transform.right * a.ManoLado.Value;
            }

            // Sólo dispara al empezar la pulsación, si está vendida y el botón
            // se ha soltado desde la compra.
            if (disparo && sold && botonLiberado && Plugin.Instancia != null) {
                Plugin.Instancia.PulsarUsar(this);
            }
        }

        // Oculta el modelo con un material transparente, o repone los
        // materiales originales.
        public void Esconder(bool si)
        {
            if (dibujos == null) {
                // The renderers are captured only on the first call, so children added later are
                // never hidden.
                dibujos = GetComponentsInChildren<Renderer>();
            }
            if (invisible == null) {
                // This is one fully transparent material shared by every weapon, created only
                // once.
                invisible = new Material(Shader.Find("Sprites/Default"));
                invisible.color = new Color(0f, 0f, 0f, 0f);
            }

            if (si) {
                // Hiding twice does nothing, so the saved originals are never overwritten with the
                // invisible material.
                if (originales != null) {
                    return;
                }
                originales = new Material[dibujos.Length][];
                for (int i = 0; i < dibujos.Length; i++) {
                    if (dibujos[i] == null) {
                        continue;
                    }
                    // Entries stay null for missing renderers, and restoring skips them.
                    originales[i] = dibujos[i].sharedMaterials;
                    Material[] nuevos = new Material[originales[i].Length];
                    for (int j = 0; j < nuevos.Length; j++) {
                        nuevos[j] = invisible;
                    }
                    dibujos[i].sharedMaterials = nuevos;
                }
                return;
            }

            if (originales == null) {
                return;
            }
            for (int i = 0; i < dibujos.Length; i++) {
                if (dibujos[i] != null && originales[i] != null) {
                    dibujos[i].sharedMaterials = originales[i];
                }
            }
            // This is cleared so that the next hide captures the current materials again.
            originales = null;
        }
    }
}
