#!/usr/bin/python3
"""Stand-in for CrpCore, the maker's AI counting server: counts the faces in an image with OpenCV's
stock frontal-face cascade (Debian: python3-opencv, opencv-data).

    /usr/bin/python3 stubs/crpcore.py PORT

POST /api/crp/count {"image": "<base64>"} -> {"code":0,"count":n,"list":[[x,y,w,h],...],"image":"<base64 jpg, boxes drawn>"}
A body that is not an image -> 400 {"code":-1,"msg":...}.
"""
import base64
import json
import sys
import threading

import cv2
import numpy as np
from standin import JsonHandler, serve

CASCADE = cv2.CascadeClassifier("/usr/share/opencv4/haarcascades/haarcascade_frontalface_default.xml")
CASCADE_LOCK = threading.Lock()  # one detection at a time: the classifier is not thread-safe


class Handler(JsonHandler):
    def do_POST(self):
        if self.path.split("?")[0] != "/api/crp/count":
            return self.answer(404, {"code": -1, "msg": "not found"})
        try:
            body = json.loads(self.body())
            img = cv2.imdecode(np.frombuffer(base64.b64decode(body["image"]), np.uint8), cv2.IMREAD_COLOR)
        except Exception:
            img = None
        if img is None:
            return self.answer(400, {"code": -1, "msg": "not an image"})
        with CASCADE_LOCK:
            faces = CASCADE.detectMultiScale(cv2.cvtColor(img, cv2.COLOR_BGR2GRAY), scaleFactor=1.1, minNeighbors=5)
        boxes = [[int(v) for v in face] for face in faces]
        for x, y, w, h in boxes:
            cv2.rectangle(img, (x, y), (x + w, y + h), (0, 0, 255), 2)
        jpg = cv2.imencode(".jpg", img)[1].tobytes()
        self.answer(200, {"code": 0, "count": len(boxes), "list": boxes, "image": base64.b64encode(jpg).decode()})


if __name__ == "__main__":
    serve(Handler, int(sys.argv[1]))
