#!/bin/bash
# Builds VectorPrint2024, starts it under Xvfb (with a tray and a window manager) on the
# stand-ins of stubs/, and checks its jobs through HTTP, the printed jobs and the window.
cd "$(dirname "$0")/.." || exit 1
raiz=$(pwd)
exe=$raiz/src/bin/Debug/net48
export DISPLAY=:77 TICKETS=${TICKETS:-/var/tmp/tickets}
u=http://localhost:50001/
dotnet build src -nologo -v q || exit 1
bash stubs/preparar.sh || exit 1
rm -f "$exe/logo.bmp" "$exe/qr.png"
Xvfb :77 -screen 0 1024x768x24 >/dev/null 2>&1 & otros=$!
sleep 1
trayer --edge top --align right --widthtype pixel --width 100 --height 24 >/dev/null 2>&1 & otros="$otros $!"
sleep 1
(cd "$exe" && LD_LIBRARY_PATH=$raiz/stubs/winspool exec mono VectorPrint2024.exe >/tmp/vectorprint-pruebas.log 2>&1) & pid=$!
trap 'kill $pid $otros 2>/dev/null; wait' EXIT
puerto() { (echo >/dev/tcp/localhost/50001) 2>/dev/null; }
for n in $(seq 100); do puerto && break; sleep 0.2; done

pasan=0; fallan=0
comprobar() { # comprobar "what" COMMAND...: counts the check
    if "${@:2}"; then pasan=$((pasan + 1)); echo "ok - $1"; else fallan=$((fallan + 1)); echo "FALLA - $1"; fi
}
i() { printf '{"type":"%s","value":"%s"}' "$1" "$2"; }
ticket() { # ticket PAPEL IMPRESORA ITEMS... : the JSON a point-of-sale page sends
    local dato; dato=$(IFS=,; echo "${*:3}")
    printf '{"papel":"%s","tipoDocumento":"ticket","nombreImpresora":"%s","dato":[%s]}' "$1" "$2" "$dato"
}
enviar() { # POSTs $1, waits until CUPS is done; sets codigo, and nuevos to the jobs it printed
    local antes; antes=$(ls "$TICKETS")
    codigo=$(curl -s -o /tmp/vp-cuerpo -D /tmp/vp-cabeceras -w '%{http_code}' -X POST --data-binary "$1" $u)
    for n in $(seq 50); do [ -z "$(lpstat -o)" ] && break; sleep 0.2; done
    nuevos=$(echo $(comm -13 <(echo "$antes") <(ls "$TICKETS")))
}
texto() { gs -q -dNOPAUSE -dBATCH -sDEVICE=txtwrite -sOutputFile=- "$TICKETS/$1" | tr -d '\r' | sed 's/^ *//; s/ *$//; s/  */ /g'; }
lineas() { enviar "$1"; texto $nuevos | grep -c .; }
trabajo_en() { [[ $nuevos =~ ^$1-[0-9]+$ ]]; }
visible() { xdotool search --onlyvisible --name "Servidor de Impresora" >/dev/null; }
largo="uno dos tres cuatro cinco seis siete ocho nueve diez once doce trece catorce quince"

# start: hidden in the tray, a ticket gets 200 "Hola mundo" with CORS and prints on the default queue
sleep 2
comprobar "arranca oculto" eval '! visible'
openbox >/dev/null 2>&1 & otros="$otros $!" # started later, as it may map the window it takes over at start
enviar "$(ticket "rollo 80mm" "" "$(i text Uno)" "$(i text Dos)" "$(i text Tres)")"
comprobar "responde 200 Hola mundo con CORS" eval '[ $codigo = 200 ] && [ "$(cat /tmp/vp-cuerpo)" = "Hola mundo" ] && grep -qi "^Access-Control-Allow-Origin: \*" /tmp/vp-cabeceras'
comprobar "sin nombre imprime en la predeterminada" trabajo_en Ticketera

# choice of printer
enviar "$(ticket "rollo 80mm" cocina "$(i text Uno)" "$(i text-center Dos)" "$(i text Tres)")"
comprobar "nombre en otras letras imprime ahi, en orden" eval 'trabajo_en Cocina && [ "$(echo $(texto $nuevos))" = "Uno Dos Tres" ]'
enviar "$(ticket "rollo 80mm" Desconocida "$(i text Uno)")"
comprobar "nombre desconocido imprime en la predeterminada" trabajo_en Ticketera

# layout
centro80=$(lineas "$(ticket "rollo 80mm" "" "$(i text-center "$largo")")")
centro57=$(lineas "$(ticket "rollo 57mm" "" "$(i text-center "$largo")")")
comprobar "text-center largo parte en mas lineas a 57mm ($centro57) que a 80mm ($centro80)" eval '[ $centro80 -gt 1 ] && [ $centro57 -gt $centro80 ]'
texto8=$(lineas "$(ticket "rollo 80mm" "" "$(i size 8)" "$(i text "$largo")")")
texto12=$(lineas "$(ticket "rollo 80mm" "" "$(i size 12)" "$(i text "$largo")")")
comprobar "text largo parte, y en mas lineas con size mayor ($texto12 > $texto8)" eval '[ $texto8 -gt 1 ] && [ $texto12 -gt $texto8 ]'
enviar "$(ticket "rollo 80mm" "" "$(i blond 1)" "$(i text Negrita)" "$(i blond 0)" "$(i text Normal)")"
comprobar "blond 1 imprime en negrita y 0 vuelve a normal" eval 'grep -aq "/FontName /DejaVuSans-Bold def" $TICKETS/$nuevos && grep -aq "/FontName /DejaVuSans def" $TICKETS/$nuevos'
enviar "$(ticket "rollo 57mm" "" "$(i text-col '2\tCafe\t3.00')" "$(i text-col "1\\t$largo\\t9.50")" "$(i text-col 'Total\t12.50')")"
comprobar "text-col: cantidad, descripcion (partida si es larga) e importe; dos columnas" eval \
    'texto $nuevos > /tmp/vp-col; grep -q "^2 Cafe 3.00$" /tmp/vp-col && grep -q "^1 uno .* 9.50$" /tmp/vp-col && grep -q "quince" /tmp/vp-col && [ $(grep -c . /tmp/vp-col) -gt 3 ] && grep -q "^Total 12.50$" /tmp/vp-col'

# QR and LOGO
enviar "$(ticket "rollo 80mm" "" "$(i QR "https://ejemplo.test/venta/123")")"
comprobar "QR: qr.png dice el valor y el trabajo lleva una imagen" eval \
    '[ "$(zbarimg -q --raw $exe/qr.png 2>/dev/null)" = "https://ejemplo.test/venta/123" ] && grep -aq "/ImageType 1" $TICKETS/$nuevos'
cp "$exe/qr.png" "$exe/logo.bmp"
enviar "$(ticket "rollo 80mm" "" "$(i LOGO "")" "$(i text-center Gracias)")"
comprobar "LOGO con logo.bmp lleva la imagen, y el texto centrado debajo" eval 'grep -aq "/ImageType 1" $TICKETS/$nuevos && [ "$(texto $nuevos)" = Gracias ]'
rm "$exe/logo.bmp"
enviar "$(ticket "rollo 80mm" "" "$(i LOGO "")" "$(i text-center Gracias)")"
comprobar "LOGO sin logo.bmp imprime el resto" eval '! grep -aq "/ImageType 1" $TICKETS/$nuevos && [ "$(texto $nuevos)" = Gracias ]'

# a body that is not a ticket
enviar "hola"; a=$codigo$nuevos
enviar ""; b=$codigo$nuevos
dos=$(curl -s -m 5 -d "" $u --next -m 5 -d "" $u) # one connection
enviar "$(ticket "rollo 80mm" "" "$(i text Siguiente)")"
comprobar "texto 500, vacio 200 (dos seguidos), sin imprimir; el siguiente imprime" eval \
    '[ "$a" = 500 ] && [ "$b" = 200 ] && [ "$dos" = "Hola mundoHola mundo" ] && [ "$(texto $nuevos)" = Siguiente ]'

# cash drawer
enviar "$(ticket "rollo 80mm" Cocina "$(i text Antes)" "$(i CAJON "")" "$(i text Despues)")"
for f in $nuevos; do if cmp -s "$TICKETS/$f" <(printf '\ep\0%%\372'); then crudo=$f; else impreso=$f; fi; done
comprobar "CAJON: ESC p 0 37 250 en crudo en la misma cola, y el ticket entero" eval \
    '[ $(wc -w <<< "$nuevos") = 2 ] && [[ $crudo == Cocina-* && $impreso == Cocina-* ]] && [ "$(echo $(texto $impreso))" = "Antes Despues" ]'

# tray and window
xdotool mousemove 1010 12 click --repeat 2 --delay 80 1; sleep 1.5
comprobar "doble clic en el icono muestra la ventana" visible
wmctrl -c "Servidor de Impresora"; sleep 1
enviar "$(ticket "rollo 80mm" "" "$(i text Oculta)")"
comprobar "cerrarla la oculta y sigue respondiendo" eval '! visible && [ $codigo = 200 ]'
xdotool mousemove 1010 12 click --repeat 2 --delay 80 1; sleep 1.5
xdotool mousemove --window "$(xdotool search --name "Apagar Servidor")" 30 12 click 1
terminado() { ! ps -p $pid -o stat= | grep -q '^[^Z]'; } # gone, or a zombie not yet reaped
for n in $(seq 300); do terminado && break; sleep 0.2; done # Mono may take ~40 s to end
comprobar "Apagar Servidor termina el programa y libera el puerto" eval 'terminado && ! puerto'

echo "$pasan passed, $fallan failed"
[ $fallan = 0 ]
